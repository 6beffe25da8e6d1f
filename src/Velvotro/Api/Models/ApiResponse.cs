/*
 * Base for top-level responses, adding the version field and the auth subtree to the field access
 * of ApiResponseUnit.
 */

namespace Velvotro.Api.Models
{
    public abstract class ApiResponse : ApiResponseUnit
    {
        public string ApiVersion { get { return Get("version"); } }

        public ApiAuthGetModel AuthModel { get { return Get<ApiAuthGetModel>("auth"); } }
    }
}
