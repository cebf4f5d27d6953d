namespace Allevik.FrameWorkCore.WebUI.AttributeTool
{
    /// <summary>
    /// DTOEdit枚举的值
    /// </summary>
	public enum DTOEditEnumValue
	{
        /// <summary>
        /// 取枚举的名称
        /// </summary>
		EnumName,
        /// <summary>
        /// 取枚举的值
        /// </summary>
		EnumValue
	}
}
