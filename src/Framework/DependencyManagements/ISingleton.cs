namespace Allevik.Framework.DependencyManagements
{
    /// <summary>
    /// 标记：实现类以单例注册为自身
    /// </summary>
    public interface ISingleton
    {
    }
}
