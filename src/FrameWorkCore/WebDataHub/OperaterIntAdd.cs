/*
 * Two IOperater addition implementations: one sums integers and one concatenates strings.
 */
namespace Allevik.FrameWorkCore.WebDataHub
{
    /// <summary>
    /// 整形加法
    /// </summary>
    public class OperaterIntAdd : IOperater<int, int, int>
    {
        public int DoOperater(int left, int right)
        {
            return left + right;
        }
    }

    public class OperaterStringAdd : IOperater<string, string, string>
    {
        public string DoOperater(string left, string right)
        {
            // string.Format renders a null operand as empty text, so ("a", null) gives "a".
            return string.Format("{0}{1}", left, right);
        }
    }
}
