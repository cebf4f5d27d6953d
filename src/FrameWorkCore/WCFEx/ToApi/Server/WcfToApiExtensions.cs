/*
 * Mounts the bridge under the /WcfApi path and registers the given service types with
 * ApiServerManager.
 */
using Microsoft.AspNetCore.Builder;

namespace Allevik.FrameWorkCore.WCFEx.ToApi.Server
{
    public static  class WcfToApiExtensions
    {
        public static void BindWcfToApi(this IApplicationBuilder app, params System.Type[] types)
        {
            app.Map("/WcfApi", builder => {
                // next is never called, so every request under /WcfApi ends in ProcessApiRequest.
                builder.Use((Microsoft.AspNetCore.Http.HttpContext context, Microsoft.AspNetCore.Http.RequestDelegate next) => {
                    return ApiServerManager.ProcessApiRequest(context);
                });
            });
            ApiServerManager.BindServiceTypes(types);
        }
    }
}
