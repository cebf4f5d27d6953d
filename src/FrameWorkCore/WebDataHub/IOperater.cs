/*
 * Generic binary operation that combines a left L and a right R into a T.
 */
namespace Allevik.FrameWorkCore.WebDataHub
{
    public interface IOperater<L, R, T>
    {
        T DoOperater(L left, R right);
    }
}
