/*
 * Groups flat address rows into a nested tree keyed first by a letter bucket (A-G, H-K, L-S, T-Z)
 * taken from the first character of each row's ProvinceID, then by province, city, county and
 * street. GetAddress changes the passed rows in place: it sets CodeID and fills any empty Code
 * field from its matching ID. When no valid level is given, it also works out how many levels the
 * data fills. The nested result is serialized and hashed into a version string. A caller that
 * sends back the version it already holds gets a null result and isreset false instead of the full
 * tree.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text; 
using Allevik.FrameWorkCore.Encrypt;
using Newtonsoft.Json;
using Allevik.FrameWorkCore.JsonEx;

namespace Allevik.FrameWorkCore.CommonModels
{
    /// <summary>
    /// One flat address row with a code and an ID for each level; GetAddress overwrites CodeID with
    /// the letter bucket and copies each ID into its Code field when that Code is null or empty.
    /// </summary>
    public class AddressBar
    {
        public string CodeID { get; set; }
        public string ProvinceCode { get; set; }
        public string ProvinceID { get; set; }
        public string CountryCode3ID { get; set; }
        public string CityCode { get; set; }
        public string CityID { get; set; }
        public string CountyCode { get; set; }
        public string CountyID { get; set; }
        public string StreetCode { get; set; }
        public string StreetID { get; set; }


    }
    public class AddressBuilder
    {


        /// <summary>
        /// 获取首字母分组
        /// </summary>
        /// <param name="CnChar"></param>
        /// <returns></returns>
        public static string GetCharSpellCode(string CnChar)
        {
            // Null or empty input yields an empty string, which GetAddress then uses as a group
            // key of its own.
            if (string.IsNullOrEmpty(CnChar))
            {
                return "";
            }
            // Only the first character decides the bucket; the rest is cut off before encoding.
            if (CnChar.Length > 1) //如果不只一个字符取一个字符 
            {
                CnChar = CnChar.Substring(0, 1);
            }
            long iCnChar;
            // Under GB2312 an ASCII character encodes to one byte and a table character to two,
            // and the branches below use this to tell letters from other characters.
            byte[] ZW = System.Text.Encoding.GetEncoding("GB2312").GetBytes(CnChar);
            //如果是字母，则直接返回 
            if (ZW.Length == 1)
            {
                // Single-byte input is bucketed by letter, e.g. "m" upper-cases to "M" and returns
                // "L-S".
                switch (CnChar.ToUpper())
                {
                    case "A":
                    case "B":
                    case "C":
                    case "D":
                    case "E":
                    case "F":
                    case "G":
                        return "A-G";
                    case "H":
                    case "J":
                    case "K":
                        return "H-K";
                    case "L":
                    case "M":
                    case "N":
                    case "O":
                    case "P":
                    case "Q":
                    case "R":
                    case "S":
                        return "L-S";
                    case "T":
                    case "U":
                    case "V":
                    case "W":
                    case "X":
                    case "Y":
                    case "Z":
                        return "T-Z";
                    default:
                        // Any other single-byte character, such as a digit, comes back upper-cased
                        // as its own group key rather than as a bucket.
                        return CnChar.ToUpper();
                }
            }

            if (ZW.Length == 2)
            {
                //获取字的首字母，大于160为汉字 
                int i1 = ZW[0];
                int i2 = ZW[1];

                // The two bytes form one number, high byte first; e.g. bytes 180 and 10 give 180 *
                // 256 + 10 = 46090, which lies in 45761–46317 and returns "A-G".
                iCnChar = i1 * 256 + i2;
                // This one character is forced to 45217, the lowest value of the first range, so
                // it always lands in "A-G" whatever its encoded value.
                if (CnChar == "重")
                {
                    iCnChar = 45217;
                }
            }
            else
            {
                // Input that encodes to more than two bytes gets 0, matches no range and returns
                // an empty string.
                iCnChar = 0;
            }
            // Groups are tested in ascending order and return on the first match; the sub-ranges
            // inside a group only split it and do not change the result.
            if ((iCnChar >= 45217 && iCnChar <= 45252) || //"啊芭擦搭蛾发噶哈"
                      (iCnChar >= 45253 && iCnChar <= 45760) ||
                      (iCnChar >= 45761 && iCnChar <= 46317) ||
                      (iCnChar >= 46318 && iCnChar <= 46825) ||
                      (iCnChar >= 46826 && iCnChar <= 47009) ||
                      (iCnChar >= 47010 && iCnChar <= 47296) ||
                      iCnChar >= 47297 && iCnChar <= 47613)
            {
                return "A-G";
            }
            if ((iCnChar >= 47614 && iCnChar <= 48118) ||
                         (iCnChar >= 48119 && iCnChar <= 49061) ||
                         (iCnChar >= 49062 && iCnChar <= 49323))
            {
                return "H-K";
            }

            if ((iCnChar >= 49324 && iCnChar <= 49895) ||
                         (iCnChar >= 49896 && iCnChar <= 50370) ||
                         (iCnChar >= 50371 && iCnChar <= 50613) ||
                         (iCnChar >= 50614 && iCnChar <= 50621) ||
                         (iCnChar >= 50622 && iCnChar <= 50905) ||
                         (iCnChar >= 50906 && iCnChar <= 51386) ||
                         (iCnChar >= 51387 && iCnChar <= 51445) ||
                         (iCnChar >= 51446 && iCnChar <= 52217))
            {
                return "L-S";
            }
            if ((iCnChar >= 52218 && iCnChar <= 52697) ||
                         (iCnChar >= 52698 && iCnChar <= 52979) ||
                         (iCnChar >= 52980 && iCnChar <= 53640) ||
                         (iCnChar >= 53689 && iCnChar <= 54480) ||
                         (iCnChar >= 54481 && iCnChar <= 55289))
            {
                return "T-Z";
            }



            // A value that falls in no range, including 0, yields an empty string.
            return "";

        }


        public static object GetAddress(List<AddressBar> address, string version = "", int levelNum = -1)
        {
            // CodeID is always recomputed here, so any value the caller set is discarded.
            foreach (var add in address)
            {
                add.CodeID = GetCharSpellCode(add.ProvinceID);
            }

            // Filling empty Codes from IDs means the grouping keys and the output carry a Code for
            // every level that has an ID.
            foreach (var add in address)
            {
                if (string.IsNullOrEmpty(add.ProvinceCode))
                {
                    add.ProvinceCode = add.ProvinceID;
                }

                if (string.IsNullOrEmpty(add.CityCode))
                {
                    add.CityCode = add.CityID;
                }
                if (string.IsNullOrEmpty(add.CountyCode))
                {
                    add.CountyCode = add.CountyID;
                }
                if (string.IsNullOrEmpty(add.StreetCode))
                {
                    add.StreetCode = add.StreetID;
                }
            }
            // Only a levelNum from 0 to 4 is kept; anything else, including the default -1, is
            // replaced by the deepest level found in the data.
            if (levelNum < 0 || levelNum > 4)
            {
                levelNum = 0;
                if (address != null)
                {
                    if (address.Any(p => !String.IsNullOrEmpty(p.ProvinceID)))
                    {
                        levelNum = 1;
                        // Each level is searched only among rows that passed the level above, so a
                        // street counts only on a row that also has a county and a city; e.g. rows
                        // with ProvinceID and CityID but no CountyID anywhere give levelNum 2.
                        var cities = address.FindAll(c => !String.IsNullOrEmpty(c.CityID));
                        if (cities != null && cities.Any())
                        {
                            levelNum = 2;
                            var counties = cities.FindAll(d => !String.IsNullOrEmpty(d.CountyID));
                            if (counties != null && counties.Any())
                            {
                                levelNum = 3;
                                var streets = counties.FindAll(s => !String.IsNullOrEmpty(s.StreetID));
                                if (streets != null && streets.Any())
                                {
                                    levelNum = 4;
                                }
                            }
                        }
                    }
                }
            }

            // At the city, county and street levels a row with a null ID is left out of that
            // level, so a province-only row adds the province with an empty city list.
            // Empty-string IDs are not filtered and form groups of their own.
            var reslut = address.OrderBy(m => m.CodeID).GroupBy(m => m.CodeID).Select(code => new
            {
                Code = code.Key,
                Item = code.OrderBy(m => m.ProvinceID).GroupBy(m => new { ProvinceCode = m.ProvinceCode, ProvinceID = m.ProvinceID }).Select(province => new
                {
                    ProvinceCode = province.Key.ProvinceCode,
                    ProvinceID = province.Key.ProvinceID,
                    Item = province.OrderBy(m => m.CityID).Where(m => m.CityID != null).GroupBy(m => new { CityCode = m.CityCode, CityID = m.CityID }).Select(city => new
                    {
                        CityCode = city.Key.CityCode,
                        CityID = city.Key.CityID,
                        Item = city.OrderBy(m => m.CountyID).Where(m => m.CountyID != null).GroupBy(m => new { CountyCode = m.CountyCode, CountyID = m.CountyID }).Select(county => new
                        {
                            CountyCode = county.Key.CountyCode,
                            CountyID = county.Key.CountyID,
                            Item = county.OrderBy(m => m.StreetID).Where(m => m.StreetID != null).Select(street => new
                            {
                                StreetCode = street.StreetCode,
                                StreetID = street.StreetID
                            })
                        })
                    })
                })

            }).ToList();
            var isreset = true;
            var sreslutjson = reslut.JsonSerializer(false);
            // The version is the Md5EncryptString result of the serialized tree with "1.0"
            // appended, so it changes whenever any grouped value or its order changes.
            var encryptResultJson = sreslutjson.Md5EncryptString() + "1.0";

            // When the caller's version equals the fresh one, the tree is withheld and isreset
            // false tells the caller to keep what it has; levelNum and the version are still
            // returned.
            if (!string.IsNullOrEmpty(version) && version == encryptResultJson )
            {
                isreset = false;
                reslut = null;
            }
            // Callers reading this anonymous object by member name depend on the exact spellings
            // reslut, isreset, version and levelNum.
            return new { reslut, isreset, version = encryptResultJson, levelNum };
        }

    }
}
