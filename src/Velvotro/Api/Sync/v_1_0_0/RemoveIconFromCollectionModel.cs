using System.Text;
using Velvotro.Api.Models;
using Velvotro.Interfaces;

namespace Velvotro.Api.Sync.v_1_0_0
{
	public class RemoveIconFromCollectionModel : ApiRequest
	{
		private readonly Icon _icon;

		public RemoveIconFromCollectionModel(Icon icon)
		{
			_icon = icon;
		}

		protected override void FillBody(StringBuilder builder, Unit parent)
		{
			// The "changes" array names the entity kinds touched, here only icons.
			using (var changes = new Array("changes", builder))
			{
				changes.Add("icon");
			}
			// Separator between the "changes" array and the "icon" unit.
			parent.And();
			using (new Unit("icon", builder))
			{
				using (var removeArray = new Array("remove", builder))
				{
					// The server's id of the icon: a local Id of an added icon is never sent to it.
					removeArray.Add(_icon.OriginId.ToString());
				}
			}
		}
	}
}
