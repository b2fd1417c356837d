using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using MainData.Classes;
using MainData.Enums;
using MainData.Helpers;
using Microsoft.Win32;
using Newtonsoft.Json;

namespace LORVETRO.Messaging
{
    public class Request
    {
        public int RowVersion { get; set; }
        public List<ProductData> Products { get; set; }

        public Request(List<ProductInfo> foundProducts, int rowVersion)
        {
            RowVersion = rowVersion;
            Products = new List<ProductData>();
            foreach (var product in foundProducts)
            {
                Products.Add(new ProductData(product));
            }
        }
    }

    public class ProductData
    {
        public Guid Guid { get; set; }
        public int ProductId { get; set; }
        public string Version { get; set; }
        public string Language { get; set; }

        public ProductData(ProductInfo product)
        {
            Guid = product.GUID;
            ProductId = product.Id;
            Version = product.CurrentVersion.ToString();
        }
    }
    public class Response
    {
        public int RowVersion { get; set; }
        public List<Message> Messages { get; set; }
    }

    public class Message
    {
        private bool isFake;
        public bool IsFake { get { return isFake || link == null; } set { isFake = value; } }

        public bool IsExpired => ExpirationDate.ToUniversalTime() < DateTime.Now.ToUniversalTime();

        public Guid Id { get; set; }
        public int ProductId { get; set; }
        public string Title { get; set; }

        private string link;
        public string Link
        {
            get
            {
                return link;
            }
            set
            {
                if (CommonHelper.IsNullOrWhiteSpace(value))
                {
                    IsFake = true;
                    return;
                }
                if (value != null && !value.StartsWith("http", StringComparison.InvariantCultureIgnoreCase))
                {
                    link = $"http://{value}";
                    return;
                }
                link = value;
            }
        }

        public bool IsPublished { get; set; }
        public DateTime PublishDate { get; set; }
        public DateTime Date { get; set; }
        public DateTime ExpirationDate { get; set; }
    }

    public class EmailChecker
    {
        public const string DefaultServiceUrl = "http://notifications.vendor.example/messages/lfu";

        /// <summary>
        /// The vendor's message service: the NotificationsUrl value under the updater's registry
        /// key, else <see cref="DefaultServiceUrl"/>.
        /// </summary>
        public static string ServiceUrl
        {
            get
            {
                string url = RegistryHelper.ReadRegistry(Registry.CurrentUser, @"SOFTWARE\braveBex\braveBex-Updater", "NotificationsUrl");
                return url == RegistryHelper.NoEntry || CommonHelper.IsNullOrWhiteSpace(url) ? DefaultServiceUrl : url;
            }
        }

        public static ActionResult GetMessages(List<ProductInfo> foundProducts, out List<Message> messages)
        {
            var rowProvider = new RowVersionProvider();
            int rowVersion = rowProvider.GetRowVersion();

            string request = JsonConvert.SerializeObject(new Request(foundProducts, rowVersion));

            messages = null;
            try
            {
                var httprequest = (HttpWebRequest)WebRequest.Create(ServiceUrl);
                httprequest.Method = "POST";
                httprequest.ContentType = "application/json";
                httprequest.ContentLength = request.Length;
                var writer = new StreamWriter(httprequest.GetRequestStream(), Encoding.ASCII);
                writer.Write(request);
                writer.Close();

                HttpWebResponse response;
                try
                {
                    response = (HttpWebResponse)httprequest.GetResponse();
                }
                catch (WebException e) when (e.Response is HttpWebResponse)
                {
                    response = (HttpWebResponse)e.Response;
                }
                var resultCode = response.StatusCode;
                if (resultCode == HttpStatusCode.OK)
                {
                    var streamReader = new StreamReader(response.GetResponseStream());
                    var result = streamReader.ReadToEnd();
                    streamReader.Close();

                    var resultMessages = JsonConvert.DeserializeObject<Response>(result);
                    if (resultMessages?.Messages?.Count > 0)
                    {
                        rowProvider.SetRowVersion(resultMessages.RowVersion);
                        messages = resultMessages.Messages;
                    }

                    return ActionResult.Success;
                }
                CommonHelper.Logger.Log($"Failed to collect messages from server. Error status: [{resultCode}]", LogErrorTypes.Warning);
                if (resultCode >= HttpStatusCode.InternalServerError)
                {
                    return ActionResult.NeedRepeat;
                }
                if (resultCode >= HttpStatusCode.BadRequest)
                {
                    return ActionResult.Fail;
                }
                return ActionResult.Unspecified;
            }
            catch (Exception e)
            {
                CommonHelper.Logger.Log($"Failed to get messages from service\n{e}", LogErrorTypes.Error);
                return ActionResult.Fail;
            }

        }
    }
}
