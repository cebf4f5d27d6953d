/*
 * Looks up the login user information for a given user id.
 */
namespace Allevik.Framework
{
    public interface IAppUserLoginService
    {
        FrameWorkCore.CommonModels.DTO_LOGIN_USER_INFO GetLoginUser(string userId);
    }
}
