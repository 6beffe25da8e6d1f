/*
 * Plain data for the signed-in user and their licence: product, cost and currency as strings,
 * purchase and expiry times, upgrade and renewal availability, and a count of new icons.
 */
using System;

namespace Velvotro.Interfaces
{
	public sealed class UserLicenseInfo
	{
		public int UserId { get; set; }

		public string UserEmail { get; set; }

		public string UserName { get; set; }

		public string ProductCodeName { get; set; }

		public string ProductName { get; set; }

		public string ProductCost { get; set; }

		public string ProductCurrency { get; set; }

		public DateTime Purchased { get; set; }

		public DateTime Expires { get; set; }

		public bool IsUpgradeAvaliable { get; set; }

		public bool IsRenewAvaliable { get; set; }

		public int TotalNewIcons { get; set; }
	}
}
