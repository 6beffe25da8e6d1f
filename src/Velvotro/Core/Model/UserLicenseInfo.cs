using System;

namespace Velvotro.Core.Model
{
    public sealed class UserLicenseInfo
    {
        /// <summary>
        /// Идентификатор пользователя
        /// </summary>
        public int UserId { get; set; }

        /// <summary>
        /// Email пользователя
        /// </summary>
        public string UserEmail { get; set; }

        /// <summary>
        /// Имя пользователя
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// Кодовое имя купленного продукта
        /// </summary>
        public string ProductCodeName { get; set; }

        /// <summary>
        /// Название продукта
        /// </summary>
        public string ProductName { get; set; }

        /// <summary>
        /// Цена продукта
        /// </summary>
        public string ProductCost { get; set; }

        /// <summary>
        /// Валюта цены продукта
        /// </summary>
        public string ProductCurrency { get; set; }

        /// <summary>
        /// Дата покупки лицензии
        /// </summary>
        public DateTime Purchased { get; set; }

        /// <summary>
        /// Дата окончания действия лицензии
        /// </summary>
        public DateTime Expires { get; set; }

        /// <summary>
        /// Доступен ли апгрейд
        /// </summary>
        public bool IsUpgradeAvaliable { get; set; }

        /// <summary>
        /// Доступно ли продление
        /// </summary>
        public bool IsRenewAvaliable { get; set; }

        /// <summary>
        /// Количество новых иконок, доступных по лицензии
        /// </summary>
        public int TotalNewIcons { get; set; }
    }
}
