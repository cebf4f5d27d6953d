namespace Allevik.FrameWorkCore.CommonModels
{
    /// <summary>
    /// 功能点类型：菜单 / 按钮
    /// </summary>
    public enum PAGE_ACTION_TYPE
    {
        /// <summary>
        /// Values start at 1, so an unset field (0) is neither type.
        /// </summary>
        MENU = 1,
        BUTTON = 2,
    }
}
