using System.Reflection;

namespace Allevik.FrameWorkCore.WebUI.AttributeTool
{
    /// <summary>
    /// 验证方法
    /// </summary>
    public interface IValidateValue
    {
        /// <summary>
        /// 验证方法的调用方式
        /// </summary>
        /// <param name="obj">entity 对象</param>
        /// <param name="property">验证的对象的属性</param>
        /// <param name="value">当前实体的验证的属性的值</param>
        /// <param name="extArgs">扩张参数,用于自定义特殊的验证时，需要额外的参数时使用</param>
        /// <returns></returns>
        ValidateResult Validator(object obj, PropertyInfo property, object value, string extArgs = "");
    }
}
