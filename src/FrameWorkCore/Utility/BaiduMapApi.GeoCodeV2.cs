using System.Collections.Generic;

namespace Allevik.FrameWorkCore.Utility
{
    /// <summary>
    /// Geocoding reply. Check status for 0 before reading result.
    /// </summary>
    public class BResult
    {
        /// <summary>
        /// 状态码，为0时正常，非0时为异常
        /// </summary>

        public int status { get; set; }

        /// <summary>
        /// 返回的数据
        /// </summary>
        public BResultParameter result { get; set; }

        /// <summary>
        /// 错误信息
        /// </summary>
        public string message { get; set; }
    }

    /// <summary>
    /// Coordinates are kept as strings, so callers must parse them before doing arithmetic.
    /// </summary>
    public class BPoint
    {
        /// <summary>
        /// 经度
        /// </summary>
        /// <returns></returns>
        public string x { get; set; }

        /// <summary>
        /// 纬度
        /// </summary>
        /// <returns></returns>
        public string y { get; set; }
    }


    /// <summary>
    /// Coordinate conversion reply, with one point for each input coordinate.
    /// </summary>
    public class BConvertResult
    {
        /// <summary>
        /// 状态码，为0时正常，非0时为异常
        /// </summary>

        public int status { get; set; }


        public List<BPoint> result { get; set; }
    }

    /// <summary>
    /// Every field is a string, including the numbers, so the reply text is kept exactly as
    /// received.
    /// </summary>
    public class BLocation
    {
        public string lng { get; set; }
        public string lat { get; set; }
        public string precise { get; set; }
        public string confidence { get; set; }
        public string level { get; set; }
        public string comprehension { get; set; }
    }

    /// <summary>
    /// Deserialization fills city and district independently. The getter falls back to district
    /// only when it is read.
    /// </summary>
    public class BAddressComponent
    {
        private string _city;
        /// <summary>
        /// 当为直辖市时  直接定位到区
        /// </summary>
        public string city { get { return string.IsNullOrEmpty(_city) ? district : _city; } set { this._city = value; } }

        /// <summary>
        ///  中文简体国家名称，目前都是"中国"
        /// </summary>
        public string country { get; set; }


        /// <summary>
        ///  行驶方向
        /// </summary>
        public string direction { get; set; }


        /// <summary>
        /// 与当前坐标点的直线距离，当base=coord且当前有query字段时才会出现
        /// </summary>
        public string distance { get; set; }


        /// <summary>
        /// 当前坐标点所在区
        /// </summary>
        public string district { get; set; }


        /// <summary>
        /// 当前坐标点所在省
        /// </summary>
        public string province { get; set; }


        /// <summary>
        /// 当前坐标点所在街路
        /// </summary>
        public string street { get; set; }


        /// <summary>
        /// 当前坐标点所在门牌
        /// </summary>
        public string street_number { get; set; }


        /// <summary>
        /// 当前坐标点所在乡镇
        /// 目前支持的乡镇有：北京市，上海市，广东省，江苏省，山东省，浙江省，四川省，安徽省，湖北省，湖南省，辽宁省，江西省，广西省，海南省，贵州省，陕西省，山西省，黑龙江省，新疆自治区。更多的乡镇数据正在逐渐开放中。
        /// </summary>
        public string town { get; set; }


        /// <summary>
        /// 街道id
        /// </summary>
        public string town_code { get; set; }


        /// <summary>
        /// 国家代码
        /// </summary>
        public string country_code { get; set; }
    }

    /// <summary>
    /// The payload inside BResult.result. Fields are strings even where the reply carries numbers,
    /// such as confidence.
    /// </summary>
    public class BResultParameter
    {
        /// <summary>
        /// 根据用户设置的解析精度和纠偏能力，纠偏后的结果
        /// </summary>
        public string formatted_address { get; set; }


        /// <summary>
        ///地址所在的商圈信息，如"人民大学,中关村,苏州街"。当无law数据时返回空字符串，有多个时以半角,号间隔。
        /// </summary>
        public string business { get; set; }


        /// <summary>
        /// 地址标识
        /// </summary>
        public BAddressComponent addressComponent { get; set; }


        /// <summary>
        /// 定位对象
        /// </summary>
        public BLocation location { get; set; }


        /// <summary>
        ///表示当前结果的解析类型。对应good/near/commonplace。分别表示如下意义：good：结果的解析精度高，可直接用于前端展现，当前对此结果的纠偏能力为90%near：附近匹配结果，对此结果的纠偏能力为60%commonplace：该结果属于精度低，纠偏成功概率不高结果。更多情况下，用于检索地址库中坐标点附近的地点，用于辅助验证
        /// </summary>
        public string precise { get; set; }


        /// <summary>
        /// 如果是召回层返回的结果，则confidence置为0，表示不确定性很高，用户需要抉择一下。其他取值【80,100】，越高越可信
        /// </summary>
        public string confidence { get; set; }


        /// <summary>
        /// 可信类型字段, 用来标注解析结果的最细致深度，参考BaiduMap_cityCode.h
        /// </summary>
        public string level { get; set; }

        /// <summary>
        /// 该段描述可提供了更精细化的定位结果，可标识outdoor、poi等环境信息
        /// </summary>
        public string comprehension { get; set; }

    }
}
