namespace Allevik.Framework.DependencyManagements
{
    /// <summary>
    /// 标记：实现类以作用域生命周期注册为自身
    /// </summary>
    public interface IScoped
    {
    }
}
