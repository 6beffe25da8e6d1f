/*
 * Builds the body that deletes an icon: a "changes" array naming "icon", followed by an "icon"
 * unit whose "remove" array holds the icon id.
 */
using Velvotro.Core.Model;
using System.Text;

namespace Velvotro.Api.Sync.v_1._0._0
{
    public class RemoveIconFromCollectionModel : ApiRequest
    {
        readonly Icon _icon;

        public RemoveIconFromCollectionModel(Icon icon)
        {
            _icon = icon;
        }

        protected override void FillBody(StringBuilder builder, Unit parent)
        {
            using (var changes = new Array("changes", builder)) {
                changes.Add("icon");
            }
            parent.And();
            using (new Unit("icon", builder)) {
                using (var removed = new Array("remove", builder)) {
                    // The icon id is added in its string form.
                    removed.Add(_icon.Id.ToString());
                }
            }
        }
    }
}
