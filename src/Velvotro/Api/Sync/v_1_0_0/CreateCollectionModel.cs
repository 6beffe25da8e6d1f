/*
 * Builds the JSON body that creates one collection: a changes list naming collection, then a
 * create list holding the collection's local Id, then an attributes map keyed by that Id. The map
 * carries the name, with default and recently_downloaded sent as the strings false.
 */
using System;
using System.Text;
using Velvotro.Api.Models;
using Velvotro.Interfaces;

namespace Velvotro.Api.Sync.v_1_0_0
{
	public class CreateCollectionModel : ApiRequest
	{
		private readonly Collection _collection;

		public CreateCollectionModel(Collection collection)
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
			using (var collectionUnit = new Unit("collection", builder))
			{
				using (var createArray = new Array("create", builder))
				{
					createArray.Add(_collection.Id);
				}
				collectionUnit.And();
				using (new Unit("attributes", builder))
				{
					// SyncService compares the client_id in the reply with this Id.
					using (var attributes = new Unit(_collection.Id, builder))
					{
						attributes.Add("id", _collection.Id);
						attributes.And();
						attributes.Add("name", _collection.Name);
						attributes.And();
						attributes.Add("default", "false");
						attributes.And();
						attributes.Add("recently_downloaded", "false");
					}
				}
			}
		}
	}
}
