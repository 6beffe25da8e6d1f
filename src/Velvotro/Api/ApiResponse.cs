/*
 * Base for top-level responses that exposes the "version" text and the parsed "auth" object.
 */
using Velvotro.Api.Models;

namespace Velvotro.Api
{
    public abstract class ApiResponse : ApiResponseUnit
    {
        public string ApiVersion => Get("version");
        public ApiAuthGetModel AuthModel => Get<ApiAuthGetModel>("auth");
    }
}
