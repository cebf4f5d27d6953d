using System.Text.RegularExpressions;
using AutoMapper;

namespace Allevik.FrameWorkCore.EFEx
{
    /// <summary>
    /// An AutoMapper naming convention that leaves member names whole instead of splitting them
    /// into words.
    /// </summary>
    public class MyConvention : INamingConvention
    {
        public string SeparatorCharacter => string.Empty;

        public string ReplaceValue(Match match)
        {
            return match.Value;
        }

        public string[] Split(string input)
        {
            // With an empty separator the char array is empty, so string.Split splits on
            // whitespace rather than returning the name unchanged.
            return input.Split(SeparatorCharacter.ToCharArray());
        }

        /// <summary>
        /// The pattern is a literal word that ordinary member names do not contain, so splitting by
        /// this expression yields no matches.
        /// </summary>
        public Regex SplittingExpression { get; } = new Regex("Cynetra");
        /// <summary>Returns the Destination Member name as is, allowing for strictness depending on the profile settings.
        ///            Remarks: This does no manipulation to the destination member name.</summary>
        public static MyConvention Instance = new MyConvention();
    }
}
