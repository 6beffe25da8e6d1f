/*
 * Builds the JSON body that deletes one collection: a changes list naming collection and a remove
 * list holding the collection's local Id, with no attributes.
 */
using System.Text;
using Velvotro.Api.Models;
using Velvotro.Interfaces;

namespace Velvotro.Api.Sync.v_1_0_0
{
	public class RemoveCollectionModel : ApiRequest
	{
		private readonly Collection _collection;

		public RemoveCollectionModel(Collection collection)
		{
			_collection = collection;
		}

		protected override void FillBody(StringBuilder builder, Unit parent)
		{
			using (var changes = new Array("changes", builder))
			{
				changes.Add("collection");
			}
			parent.And();
			using (new Unit("collection", builder))
			{
				using (var removeArray = new Array("remove", builder))
				{
					removeArray.Add(_collection.Id);
				}
			}
		}
	}
}
