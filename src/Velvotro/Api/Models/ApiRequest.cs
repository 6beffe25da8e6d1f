/*
 * Builds the full JSON text of a request. The outer object holds the version, an application block
 * and an auth block with the licence hash, followed by the subclass body. Disposing each Unit
 * closes its section.
 */
using System.Text;
using Velvotro.Core;

namespace Velvotro.Api.Models
{
    public abstract partial class ApiRequest
    {
        protected abstract void FillBody(StringBuilder builder, Unit parent);

        public virtual string GetContent()
        {
            var builder = new StringBuilder();
            using (var head = new Unit(builder))
            {
                head.Add("version", "1.0.0");
                head.And();

                using (var application = new Unit("application", builder))
                {
                    application.Add("application_id", "YOUR_APPLICATION_ID");
                    application.And();

                    application.Add("platform", "win");
                    application.And();

                    application.Add("version", "5.7.1.8");
                }

                head.And();

                using (var auth = new Unit("auth", builder))
                {
                    // The hash is read anew on every call.
                    auth.Add("hash", Icons8Core.LicenseHash);
                }

                head.And();

                // Runs last and inside head, after head.And(), so the body must begin with a
                // member and not with a comma.
                FillBody(builder, head);
            }

            return builder.ToString();
        }
    }
}
