using GrapeCity.Forguncy.ServerApi;
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Baidu.Aip.Ocr;
using System.Net.Http;
using Microsoft.AspNetCore.Http;
using Forguncy.U8UserControl;
using Newtonsoft.Json.Linq;	



namespace BaiDuAI
{
    public class BaiDuAI : ForguncyApi
    {
        [PostAttribute]
        public async Task GeneralBasicUrlDemo()
        {
            try
            {
                var img = await Context.Request.ReadFormAsync();
               
                var key = new ColumnValuePair
                {
                    ColumnName = "ID",
                    Value = 1
                };

                var API = DataAccess.GetTableData("WebConfig", key);
              
                var API_KEY = API["ApiKey"].ToString();
                var SECRET_KEY = API["SecretKey"].ToString();
                var client = new Baidu.Aip.Ocr.Ocr(API_KEY, SECRET_KEY);
                client.Timeout = 60000;


                HttpClient httpClient = new HttpClient();
                var url = httpClient.GetAsync(img["url"]);
                var urlstring = url.Result.Content.ReadAsByteArrayAsync().Result;

                var idCardSide = img["idCardSide"];
                var options = new Dictionary<string, object>{
                    {"detect_direction", "true"},
                    {"detect_risk", "false"}
                };


                var result = client.Idcard(urlstring, idCardSide, options);
                await Context.Response.WriteAsync(result.ToString());


            }
            catch (Exception e)
            {

                await Context.Response.WriteAsync(e.ToString());
            }


        }

        [PostAttribute]
        public async Task DrivingLicenseDemo()
        {
            try
            {
                var img = Context.Request.ReadFormAsync().Result;
                
                var key = new ColumnValuePair
                {
                    ColumnName = "ID",
                    Value = 1
                };

                var API = DataAccess.GetTableData("WebConfig", key);
               
                var API_KEY = API["ApiKey"].ToString();
                var SECRET_KEY = API["SecretKey"].ToString();
                var client = new Baidu.Aip.Ocr.Ocr(API_KEY, SECRET_KEY);
                client.Timeout = 60000;


                HttpClient httpClient = new HttpClient();
                var url = httpClient.GetAsync(img["url"]);
                var urlstring = url.Result.Content.ReadAsByteArrayAsync().Result;

                var idCardSide = img["idCardSide"];
                var options = new Dictionary<string, object>{
                    {"detect_direction", "true"}
                    
                };


                var result = client.DrivingLicense(urlstring, options);
                await Context.Response.WriteAsync(result.ToString());


            }
            catch (Exception )
            {

                await Context.Response.WriteAsync("识别失败，请检查配置重新尝试");
            }
        }

        [PostAttribute]
        public async Task VehicleLicenseDemo()
        {
            try
            {
                var img = await Context.Request.ReadFormAsync();
               
                var key = new ColumnValuePair
                {
                    ColumnName = "ID",
                    Value = 1
                };

                var API = DataAccess.GetTableData("WebConfig", key);
              
                var API_KEY = API["ApiKey"].ToString();
                var SECRET_KEY = API["SecretKey"].ToString();
                var client = new Baidu.Aip.Ocr.Ocr(API_KEY, SECRET_KEY);
                client.Timeout = 60000;


                HttpClient httpClient = new HttpClient();
                var url = httpClient.GetAsync(img["url"]);
                var urlstring = url.Result.Content.ReadAsByteArrayAsync().Result;

                var idCardSide = img["idCardSide"];
                var options = new Dictionary<string, object>{
                    {"detect_direction", "true"},
                    {"accuracy", "normal"}
                    
                };


                var result = client.VehicleLicense(urlstring, options);
                await Context.Response.WriteAsync(result.ToString());


            }
            catch (Exception )
            {

                await Context.Response.WriteAsync("识别失败，请检查配置重新尝试");
            }
        }

        [PostAttribute]
        public async Task BankcardDemo()
        {
            try
            {
                var img = Context.Request.ReadFormAsync().Result;
               
                var key = new ColumnValuePair
                {
                    ColumnName = "ID",
                    Value = 1
                };

                var API = DataAccess.GetTableData("WebConfig", key);
                
                var API_KEY = API["ApiKey"].ToString();
                var SECRET_KEY = API["SecretKey"].ToString();
                var client = new Baidu.Aip.Ocr.Ocr(API_KEY, SECRET_KEY);
                client.Timeout = 60000;


                HttpClient httpClient = new HttpClient();
                var url = httpClient.GetAsync(img["url"]);
                var urlstring = url.Result.Content.ReadAsByteArrayAsync().Result;

              
                var result = client.Bankcard(urlstring);
                await Context.Response.WriteAsync(result.ToString());


            }
            catch (Exception )
            {

                await Context.Response.WriteAsync("识别失败，请检查配置重新尝试");
            }
        }
        
        [PostAttribute]
        public async Task BusinessLicenseDemo()
        {
            try
            {
                var img = Context.Request.ReadFormAsync().Result;
              
                var key = new ColumnValuePair
                {
                    ColumnName = "ID",
                    Value = 1
                };

                var API = DataAccess.GetTableData("WebConfig", key);
               
                var API_KEY = API["ApiKey"].ToString();
                var SECRET_KEY = API["SecretKey"].ToString();
                var client = new Baidu.Aip.Ocr.Ocr(API_KEY, SECRET_KEY);
                client.Timeout = 60000;


                HttpClient httpClient = new HttpClient();
                var url = httpClient.GetAsync(img["url"]);
                var urlstring = url.Result.Content.ReadAsByteArrayAsync().Result;

            
                var result = client.BusinessLicense(urlstring);
                await Context.Response.WriteAsync(result.ToString());


            }
            catch (Exception )
            {

                await Context.Response.WriteAsync("识别失败，请检查配置重新尝试");
            }
        }

        
        [PostAttribute]
        public async Task VatInvoiceDemo()
        {
            try
            {
                var img = Context.Request.ReadFormAsync().Result;
               
                var key = new ColumnValuePair
                {
                    ColumnName = "ID",
                    Value = 1
                };

                var API = DataAccess.GetTableData("WebConfig", key);
               
                var API_KEY = API["ApiKey"].ToString();
                var SECRET_KEY = API["SecretKey"].ToString();
                var client = new Baidu.Aip.Ocr.Ocr(API_KEY, SECRET_KEY);
                client.Timeout = 60000;


                HttpClient httpClient = new HttpClient();
                var url = httpClient.GetAsync(img["url"]);
                var urlstring = url.Result.Content.ReadAsByteArrayAsync().Result;

               
                var result = client.VatInvoice(urlstring);
                await Context.Response.WriteAsync(result.ToString());


            }
            catch (Exception )
            {

                await Context.Response.WriteAsync("识别失败，请检查配置重新尝试");
            }
        }
        

    }
}
