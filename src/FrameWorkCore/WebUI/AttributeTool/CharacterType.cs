namespace Allevik.FrameWorkCore.WebUI.AttributeTool
{
    /// <summary>
    /// 属性的字符数据类型定义
    /// </summary>
    public enum CharacterType
    {
        /// <summary>
        /// 简单字符
        /// 任意字母、数字、斜杠-横线-下划线-点的组合。
        /// </summary>
        Simple = 10,
        /// <summary>
        /// 数字字符
        /// [0123456789],正负数均可
        /// </summary>
        Number = 12,

        /// <summary>
        /// Code39
        /// 所有26个大写字母（‘A’ – ‘Z’）、10个数字（‘0’ – ‘9’）、以及如下字符：
        /// -（连字符） 、.（点号）、$（美元符）、/（正斜线）、+（加号）、%（百分比符号）、空格
        /// </summary>
        Code39=39,

        /// <summary>
        /// 一个ascii字符
        /// </summary>
        Code128 = 128,

        /// <summary>
        /// 复杂字符
        /// 含 (0-9)、(a-z)、(A-Z)、(_)、(-)、(#)、(&amp;)、(`)、(~)、(!)、(@) 的组合字符
        /// _、-、#、&amp;、`、~、!、@
        /// </summary>
        Complex = 20,
        /// <summary>
        /// 电子邮箱
        /// </summary>
        Email = 30,
        /// <summary>
        /// 手机号码，国内1开头
        /// </summary>
        Mobile = 40,

        /// <summary>
        /// 时段，格式如下
        /// 09:22-11:22
        /// </summary>
        Period = 50,

        /// <summary>
        /// Values are spaced apart and not in declaration order. None is declared last yet equals
        /// 0, the default of an unset CharacterType field. Custom and PostCode carry no rule of
        /// their own here.
        /// </summary>
        Custom = 80,
        PostCode = 85,
        /// <summary>
        /// 不限制
        /// </summary>
        None=0
    }
}
