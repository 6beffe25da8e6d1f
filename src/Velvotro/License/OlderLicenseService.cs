using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using Velvotro.Common;
using Velvotro.Interfaces;
using Newtonsoft.Json;
using NLog;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Security;

namespace Velvotro.License
{
	/// <summary>
	/// Сервис управления лицензиями
	/// </summary>
	internal sealed class LicenseService : ILicenseService
	{
		#region Fields

		private static readonly Logger Log = LogManager.GetCurrentClassLogger();

		private const string LicenseFileName = "license.json";
		private const int MinPngPaidSize = 128;

		private readonly IAnalyticsService _analyticsService;
		private readonly string _apiLoginUrl;
		private readonly string _apiInfoUrl;

		private volatile License _license;

		#endregion

		#region Properties

		public string LicenseHash => _license?.Hash;

		#endregion

		#region .ctor

		public LicenseService()
		{
			_analyticsService = SimpleIoc.Default.GetInstance<IAnalyticsService>();
			_apiLoginUrl = ConfigurationManager.AppSettings["ApiLoginUrl"];
			_apiInfoUrl = ConfigurationManager.AppSettings["ApiInfoUrl"];
		}

		#endregion

		#region Methods

		public void Initialize()
		{
			License license = null;

			try
			{
				license = LoadLicense();
			}
			catch (Exception ex)
			{
				Log.Error(ex, "Failed to load license from file");
			}

			if (license == null)
			{
				_analyticsService.SendIdentity();
				return;
			}

			_license = license;
			NotifyNewLicenseApplied();

			// Если у нас есть хеш - отправим запрос на получение информации
			if (string.IsNullOrEmpty(_license.Hash)) return;

			try
			{
				var request = (HttpWebRequest)WebRequest.Create(_apiInfoUrl + "?hash=" + _license.Hash);

				request.Method = "GET";
				request.Headers["caller"] = "icons8winapp";

				request.BeginGetResponse(OnEndLicenseRequest, request);

				Log.Debug("Sent license validation request");
			}
			catch (Exception ex)
			{
				Log.Error(ex, "Failed to send license validation request");
			}
		}

		/// <summary>
		/// Отправить запрос на лицензию
		/// </summary>
		/// <param name="email">Почта</param>
		/// <param name="password">Пароль</param>
		public void SendLoginRequest(string email, string password)
		{
			try
			{
				// Создаем и настраиваем запрос
				var request = (HttpWebRequest)WebRequest.Create(_apiLoginUrl);

				request.Method = "POST";
				request.ContentType = "application/x-www-form-urlencoded";
				request.Headers["charset"] = "UTF-8";
				request.Headers["caller"] = "icons8winapp";

				using (var writeStream = request.GetRequestStream())
				{
					// Формируем запрос с учетом данных
					var postParams = string.Format("email={0}&password={1}",
						Uri.EscapeDataString(email),
						Uri.EscapeDataString(password));

					// Кодируем и записываем
					var encoding = new UTF8Encoding();
					var bytes = encoding.GetBytes(postParams);

					writeStream.Write(bytes, 0, bytes.Length);
				}

				request.BeginGetResponse(OnEndLicenseRequest, request);

				Log.Debug("Sent license request");
			}
			catch (Exception ex)
			{
				Log.Error(ex, "Failed to send license request. Url: '{0}'", _apiLoginUrl);
				Messenger.Default.Send(new LicenseRequestFailedMessage());
			}
		}

		/// <summary>
		/// Обработать ответ на запрос лицензии
		/// </summary>
		/// <param name="ar">Объект состояния асинхронной операции</param>
		private void OnEndLicenseRequest(IAsyncResult ar)
		{
			// Сохраним текущую лицензию
			var previousLicense = _license;

			try
			{
				using (var response = ((HttpWebRequest)ar.AsyncState).EndGetResponse(ar))
				{
					using (var r = response.GetResponseStream())
					{
						if (r == null)
						{
							throw new Exception("Failed to send license request: responce is empty'");
						}

						using (var reader = new StreamReader(r, Encoding.UTF8))
						{
							// Обрабатываем ответ на запрос
							var data = reader.ReadToEnd();
							_license = ProcessLicense(data);

							// Сохраняем лицензию
							SaveLicense(_license);

							Log.Debug("Processed license responce");
						}
					}
				}
			}
			catch (AggregateException ex)
			{
				_license = null;

				Log.Error(ex, "Failed to send license request");

				Messenger.Default.Send(new LicenseResponceProcessingFailedMessage(ex.Message));
			}
			catch (Exception ex)
			{
				_license = null;

				Log.Error(ex, "Failed to send license request");
				Messenger.Default.Send(new LicenseResponceProcessingFailedMessage());
			}

			// Если была изменена лицензия - уведомляем о новой
			if (previousLicense == null && _license != null ||
				(previousLicense != null && _license == null) ||
				(previousLicense != null && _license != null &&
					JsonConvert.SerializeObject(previousLicense) != JsonConvert.SerializeObject(_license)))
			{
				// Уведомляем, что новая лицензия применена
				NotifyNewLicenseApplied();
			}
		}

		/// <summary>
		/// Обработать ответ с информацией о лицензии
		/// </summary>
		/// <param name="data">Сырые данные ответа</param>
		/// <returns>Объект, описывающие лицензию пользователя</returns>
		private static License ProcessLicense(string data)
		{
			var license = new License
			{
				UserInfo = new UserInfo(),
				LicenseInfo = new LicenseInfo
				{
					ProductInfo = new ProductInfo(),
					UpgradeInfo = new UpgradeInfo
					{
						NewIcons = new NewIcons
						{
							NewIconsByPlatforms = new List<NewIconsByPlatform>()
						}
					}
				}
			};

			// Загружаем xml и получаем основную ветку с данными
			XDocument xml;
			var readerSettings = new XmlReaderSettings
			{
				DtdProcessing = DtdProcessing.Prohibit,
				XmlResolver = null,
				IgnoreWhitespace = true
			};
			using (var stringReader = new StringReader(data))
			using (var xmlReader = XmlReader.Create(stringReader, readerSettings))
			{
				xml = XDocument.Load(xmlReader);
			}
			if (xml.Root == null)
			{
				throw new Exception("Failed to process login responce: wrong responce content");
			}

			// Проверяем наличие ошибки
			var errorNode = xml.Root.XPathSelectElement("//velvotro/error");
			if (errorNode != null)
			{
				var inner = new Exception(string.Format("Failed to process login responce. Code: '{0}', Message: '{1}'",
					GetAttrValue(errorNode, "code"), errorNode.Value));
				throw new AggregateException(errorNode.Value, inner);
			}

			// Вытаскиваем информацию о пользователе и о лицензиии
			var profileNode = xml.Root.XPathSelectElement("//velvotro/result/profile");
			var licenseNode = xml.Root.XPathSelectElement("//velvotro/result/licenses/license");
			if (profileNode == null)
			{
				throw new Exception("Failed to process login responce: wrong responce content");
			}

			// Устанавливаем хеш
			license.Hash = GetNodeValue(xml.Root.XPathSelectElement("//velvotro/result"), "login");
			if (string.IsNullOrEmpty(license.Hash))
			{
				license.Hash = GetAttrValue(xml.Root.XPathSelectElement("//velvotro/result/info"), "hash");
			}

			// Устанавливаем информацию о пользователе
			int userId;
			if (int.TryParse(GetNodeValue(profileNode, "id"), out userId))
			{
				license.UserInfo.Id = userId;
			}

			license.UserInfo.Name = GetNodeValue(profileNode, "name");
			license.UserInfo.Email = GetNodeValue(profileNode, "email");

			if (licenseNode != null)
			{
				// Устанавливаем информацию о лицензии
				license.LicenseInfo.Name = GetAttrValue(licenseNode, "name");
				license.LicenseInfo.Email = GetNodeValue(licenseNode, "email");
				// Устанавливаем информацию о продукте
				license.LicenseInfo.ProductInfo.CodeName = GetNodeValue(licenseNode, "product");
				license.LicenseInfo.ProductInfo.Name = GetAttrValue(licenseNode.XPathSelectElement("product"), "name");
				license.LicenseInfo.ProductInfo.Cost = GetAttrValue(licenseNode.XPathSelectElement("product"), "cost");
				license.LicenseInfo.ProductInfo.Currency = GetAttrValue(licenseNode.XPathSelectElement("product"), "currency");

				license.LicenseInfo.PurchasedStr = GetNodeValue(licenseNode, "purchased");
				license.LicenseInfo.Purchased = string.IsNullOrEmpty(license.LicenseInfo.PurchasedStr)
					? DateTime.MinValue
					: DateTime.Parse(license.LicenseInfo.PurchasedStr);
				license.LicenseInfo.ExpiresStr = GetNodeValue(licenseNode, "expiry");
				license.LicenseInfo.Expires = string.IsNullOrEmpty(license.LicenseInfo.ExpiresStr)
					? DateTime.MinValue
					: DateTime.Parse(license.LicenseInfo.ExpiresStr);

				var featuresText = string.Empty;
				
				// Возможность пользования без ссылки
				var nolink = GetNodeValue(licenseNode, "//features/nolink");
				featuresText += nolink;
				if (nolink == "1")
				{
					license.LicenseInfo.Features |= LicenseFeature.NoLink;
				}

				// Возможность сгенерировать векторный формат
				var vector = GetNodeValue(licenseNode, "//features/vector");
				featuresText += vector;
				if (vector == "1")
				{
					license.LicenseInfo.Features |= LicenseFeature.Vector;
				}

				// Возможность получать обновления лицензии
				var updates = GetNodeValue(licenseNode, "//features/updates");
				featuresText += updates;
				if (updates == "1")
				{
					license.LicenseInfo.Features |= LicenseFeature.Updates;
				}

				license.LicenseInfo.FeaturesStr = featuresText;
				license.LicenseInfo.DownloadCode = GetNodeValue(licenseNode, "download-code");
				license.LicenseInfo.Signature = GetNodeValue(licenseNode, "signature");

				// Устанавливаем информацию об обновлениях
				int totalIcons;
				if (int.TryParse(GetAttrValue(licenseNode.XPathSelectElement("//upgrade/new-icons"), "total"), out totalIcons))
				{
					license.LicenseInfo.UpgradeInfo.NewIcons.TotalIcons = totalIcons;
				}
				foreach (var platform in licenseNode.XPathSelectElements("//upgrade/new-icons/platform"))
				{
					var name = GetAttrValue(platform, "name");
					int pTotalIcons;
					int.TryParse(platform.Value, out pTotalIcons);

					license.LicenseInfo.UpgradeInfo.NewIcons.NewIconsByPlatforms
						.Add(new NewIconsByPlatform { Platform = name, TotalIcons = pTotalIcons });
				}

				// Информация об обновлении лицензии
				license.LicenseInfo.UpgradeInfo.IsUpgradeAvaliable = 
					GetAttrValue(licenseNode.XPathSelectElement("//upgrade/upgrade"), "available") == "1";
				license.LicenseInfo.UpgradeInfo.UpgradeUrl =
					GetAttrValue(licenseNode.XPathSelectElement("//upgrade/upgrade"), "url");
				license.LicenseInfo.UpgradeInfo.IsRenewAvaliable =
					GetAttrValue(licenseNode.XPathSelectElement("//upgrade/renew"), "available") == "1";
				license.LicenseInfo.UpgradeInfo.RenewUrl =
					GetAttrValue(licenseNode.XPathSelectElement("//upgrade/renew"), "url");

				// Проверяем цифровую подпись
				if (!CheckSignature(license.LicenseInfo))
				{
					throw new Exception("Failed to process login responce: wrong signature");
				}

				ApplicationCommon.SetLicenseHash(license.Hash);
				ApplicationCommon.SetLicenseEmail(license.UserInfo?.Email);
			}

			return license;
		}

		/// <summary>
		/// Получить значение тега
		/// </summary>
		/// <param name="element">Xml-элемент</param>
		/// <param name="elementName">Имя тега</param>
		/// <returns>Значение тега; null - если не найден</returns>
		private static string GetNodeValue(XNode element, string elementName)
		{
			var xElement = element?.XPathSelectElement(elementName);
			if (xElement == null) return null;

			return xElement.Value;
		}

		/// <summary>
		/// Получить значение атрибута тега
		/// </summary>
		/// <param name="element">Xml-элемент</param>
		/// <param name="attrName">Имя атрибута</param>
		/// <returns>Значение атрибута тега; null - если не найден</returns>
		private static string GetAttrValue(XElement element, string attrName)
		{
			var attribute = element?.Attribute(attrName);
			return attribute?.Value;
		}

		/// <summary>
		/// Проверить подпись информации о лицензии используя публичный ключ
		/// </summary>
		/// <param name="licenseInfo">Объект с информацией о лицензии</param>
		/// <returns>true - все нормально; false - подпись неверна</returns>
		private static bool CheckSignature(LicenseInfo licenseInfo)
		{
			// Склеиваем необходимые для вычисления подписи данные
			var originalSource = licenseInfo.Email + licenseInfo.DownloadCode +
				licenseInfo.FeaturesStr + licenseInfo.ExpiresStr;
			// Получаем массив байтов из исходных данных
			var originalData = Encoding.UTF8.GetBytes(originalSource);
			// Получаем подпись
			var signature = Convert.FromBase64String(licenseInfo.Signature);

			// Загружаем публичный ключ
			using (var keyReader = new StringReader(@"-----BEGIN PUBLIC KEY-----
MIIBIjANBgkqhkiG9w0BAQEFAAOCAQ8AMIIBCgKCAQEAqjridmxmD7t92igu8fl/
rioESJBuUPb38N4obMxs0e5oDkGHUxsJVYXNTjztZV5DlJrQHhGxLF5uiKdmxFwY
CmQsAs191Rpy+iZiiKfheKGBOBfKcfRfv9rbLiOzZwneX2c6/zZfAe49RlIM0yUK
zWQaegz8zL5A3Qlbuf6l+P3HSseLtjH9TldYoJE5ULKawdzD03ut0BQSzVXtrlDw
SLvHXMLdKY/jMQdIdwbMcE2qwHLetI4zx9aHfPGmjqWasPOVqCIi37b9o2A0GKf0
u0YxSH/MG5PViTEfs+Cs2a+Kk1qmPGsZi//SqQ1+jKutwDJQnCl9o89WAMd9wo1N
8QIDAQAB
-----END PUBLIC KEY-----"))
			{
				// Читаем публичный ключ из потока
				var key = (RsaKeyParameters)new PemReader(keyReader).ReadObject();
				// Создаем расчетчик подписи и инициализируем проверкой цифровой подписи публичным ключом
				var signer = SignerUtilities.GetSigner("SHA-1withRSA");
				signer.Init(false, key);
				signer.BlockUpdate(originalData, 0, originalData.Length);

				return signer.VerifySignature(signature);
			}
		}

		/// <summary>
		/// Загрузить информацию о лицензии из файла
		/// </summary>
		/// <returns>Объект, описывающие лицензию пользователя; null - если не удалось загрузить</returns>
		private static License LoadLicense()
		{
			// Формируем путь к файлу
			var filePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
				"Velvotro",
				"Data",
				LicenseFileName);
			// Не сущетсует такого файла
			if (!File.Exists(filePath)) return null;

			// Вытаскиваем лицензию из файла
			var license = JsonConvert.DeserializeObject<License>(File.ReadAllText(filePath));
			// Проверяем подпись (при наличии)
			if (!string.IsNullOrEmpty(license.LicenseInfo.FeaturesStr) &&
				!CheckSignature(license.LicenseInfo))
			{
				return null;
			}

			// Возможности и срок действия восстанавливаем из подписанных строк
			license.LicenseInfo.Features = GetFeatures(license.LicenseInfo.FeaturesStr, license.LicenseInfo.Features);
			license.LicenseInfo.Expires = string.IsNullOrEmpty(license.LicenseInfo.ExpiresStr)
				? DateTime.MinValue
				: DateTime.Parse(license.LicenseInfo.ExpiresStr);

			ApplicationCommon.SetLicenseHash(license.Hash);
			ApplicationCommon.SetLicenseEmail(license.UserInfo?.Email);

			return license;
		}

		/// <summary>
		/// Получить возможности лицензии из строки возможностей
		/// </summary>
		/// <param name="featuresStr">Строка возможностей (nolink, vector, updates)</param>
		/// <param name="storedFeatures">Сохраненные возможности</param>
		/// <returns>Возможности лицензии</returns>
		private static LicenseFeature GetFeatures(string featuresStr, LicenseFeature storedFeatures)
		{
			if (string.IsNullOrEmpty(featuresStr)) return LicenseFeature.None;
			if (featuresStr.Length != 3) return storedFeatures;

			var features = LicenseFeature.None;
			if (featuresStr[0] == '1') features |= LicenseFeature.NoLink;
			if (featuresStr[1] == '1') features |= LicenseFeature.Vector;
			if (featuresStr[2] == '1') features |= LicenseFeature.Updates;

			return features;
		}

		/// <summary>
		/// Сохранить лицензию в файл
		/// </summary>
		/// <param name="license">Объект, описывающие лицензию пользователя</param>
		private static void SaveLicense(License license)
		{
			// Формируем путь к папке и проверяем ее наличие
			var folderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
				"Velvotro",
				"Data");
			if (!Directory.Exists(folderPath))
			{
				Directory.CreateDirectory(folderPath);
			}

			// Сериализуем объект и сохраняем в файл
			var data = JsonConvert.SerializeObject(license);
			var filePath = Path.Combine(folderPath, LicenseFileName);
			File.WriteAllText(filePath, data);
			Log.Debug("Saved license. File: '{0}'", filePath);

			ApplicationCommon.SetLicenseHash(license.Hash);
			ApplicationCommon.SetLicenseEmail(license.UserInfo?.Email);
		}

		/// <summary>
		/// Оповестить остальную программу об изменении лицензии
		/// </summary>
		private void NotifyNewLicenseApplied()
		{
			// Оповещаем, что новая лицензия применена
			Messenger.Default.Send(new LicenseAppliedMessage(UserLicenseInfo));

			_analyticsService.SendIdentity();
		}

		/// <summary>
		/// Выйти из текущей лицензии
		/// </summary>
		public void Logout()
		{
			_license = null;

			// Удяляем файл лицензии
			try
			{
				var filePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
					"Velvotro",
					"Data",
					LicenseFileName);
				// Файла нет
				if (!File.Exists(filePath)) return;

				File.Delete(filePath);
				Log.Debug("Deleted license file");
			}
			catch (Exception ex)
			{
				Log.Error(ex, "Failed to delete license file");
			}

			// Оповещаем, что лицензия поменялась
			NotifyNewLicenseApplied();
		}

		/// <summary>
		/// Пользователь может применять тип экспорта
		/// </summary>
		/// <param name="exportType">Тип экспорта</param>
		/// <param name="size">Размер иконки</param>
		/// <returns>true - может; false - нет</returns>
		public bool CanUseExportType(ExportType exportType, int size)
		{
			switch (exportType)
			{
				case ExportType.Png:
					return size < MinPngPaidSize ||
						(_license != null && _license.LicenseInfo.Features.HasFlag(LicenseFeature.NoLink));
				case ExportType.Jpeg:
				case ExportType.Svg:
				case ExportType.WebFont:
					// Только при флаге доступности векторных форматов
					return _license != null && _license.LicenseInfo.Features.HasFlag(LicenseFeature.Vector);
				default:
					return false;
			}
		}

		/// <summary>
		/// Иконку доступна для скачивания в таком формате и размере
		/// </summary>
		/// <param name="icon">Модель иконки</param>
		/// <param name="exportType">Тип экспорта</param>
		/// <param name="size">Размер при экспорте</param>
		/// <returns>true - может; false - нет</returns>
		public bool IsIconExportable(Icon icon, ExportType exportType, int size)
		{
			if (icon.Platform == PlatformType.FeatherDark)
			{
				// Могут скачать бесплатно
				return true;
			}

			// PNG иконка
			if (exportType == ExportType.Png && size < MinPngPaidSize)
			{
				return true;
			}

			// Бесплатные не проверяем на права
			if (ApplicationCommon.IsFreeCategory(icon.Category) && size < MinPngPaidSize)
			{
				return true;
			}

			// Возможно использовать тип экспорта и иконку создали до истечения срока лицензии
			return CanUseExportType(exportType, size) && icon.CreatedDate <= _license.LicenseInfo.Expires;
		}

		/// <summary>
		/// Информация о лицензии пользователя в контексте библиотеки
		/// </summary>
		public UserLicenseInfo UserLicenseInfo
		{
			get
			{
				if (_license == null)
				{
					return null;
				}

				return new UserLicenseInfo
				{
					UserId = _license.UserInfo.Id,
					UserEmail = _license.UserInfo.Email,
					UserName = _license.UserInfo.Name,
					ProductCodeName = _license.LicenseInfo.ProductInfo.CodeName,
					ProductName = _license.LicenseInfo.ProductInfo.Name,
					ProductCost = _license.LicenseInfo.ProductInfo.Cost,
					ProductCurrency = _license.LicenseInfo.ProductInfo.Currency,
					Expires = _license.LicenseInfo.Expires,
					Purchased = _license.LicenseInfo.Purchased,
					IsUpgradeAvaliable = _license.LicenseInfo.UpgradeInfo.IsUpgradeAvaliable &&
							!string.IsNullOrEmpty(_license.LicenseInfo.UpgradeInfo.UpgradeUrl),
					IsRenewAvaliable = _license.LicenseInfo.UpgradeInfo.IsRenewAvaliable &&
						!string.IsNullOrEmpty(_license.LicenseInfo.UpgradeInfo.RenewUrl),
					TotalNewIcons = _license.LicenseInfo.UpgradeInfo.NewIcons.TotalIcons
				};
			}
		}

		#endregion
	}
}
