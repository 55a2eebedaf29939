/*
 * Sends an HTTP request built from the configured DataItem tree and can store the reply in a named
 * parameter. ExecuteAsync evaluates the URL, and GetTargetUrl makes it absolute; for GET and
 * DELETE, GetTargetUrl also appends the evaluated data as a query string. PostRequest then sends
 * the request; for POST and PUT, GetPostDataContent builds a JSON or form body. Both the query
 * string and the body come from EvaluateItemData, which resolves formulas in the tree against the
 * execution context. The other members let the designer find formula references and searchable
 * text by walking the same tree by kind.
 */
using GrapeCity.Forguncy.Commands;
using GrapeCity.Forguncy.Plugin;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Net.Security;
using System.Threading.Tasks;
using System.Web;

namespace PostDataToWebApi
{
    [Designer("PostDataToWebApi.PostDataCommandDesigner, PostDataToWebApi")]
    [Icon("pack://application:,,,/PostDataToWebApi;component/Resources/Icon.png")]
    public class PostDataCommand : Command, IReferenceFormula, IPropertySearchable, ICommandExecutableInServerSideAsync, IServerCommandParamGenerator
    {
        public object WebUrl { get; set; }
        /// <summary>
        /// The root starts as an unnamed Object item, so it displays under the request-data label.
        /// </summary>
        public DataItem PostData { get; set; } = new DataItem() {DataItemType = DataItemType.Object};
        [JsonConverter(typeof(StringEnumConverter))]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
        public HttpMethod Method { get; set; } = HttpMethod.POST;
        public string SuccessCallback { get; set; } = Resources.CallbackRemind_Success + Environment.NewLine + "//console.log(result);";
        public string ErrorCallback { get; set; } = Resources.CallbackRemind_Error + Environment.NewLine + "console.error(error);";
        /// <summary>
        /// Name of the parameter that receives the response body. When it is empty, the body is not
        /// read on success.
        /// </summary>
        public string NewParameter { get; set; }
        /// <summary>
        /// May be null. Each entry's Type is the header name and its Value is the header value;
        /// both are evaluated as formulas at run time.
        /// </summary>
        public List<RequestHeaderSaveAndLoad> Header { get; set; }

        public override CommandScope GetCommandScope()
        {
            // Task and Workflow are among these scopes, and
            // DataItemHelper.CommandScopeInServerSide treats them as server-side.
            return CommandScope.Form | CommandScope.Lifecycle | CommandScope.Task | CommandScope.Workflow | CommandScope.Button | CommandScope.CustomCommand | CommandScope.BindingEvent;
        }

        /// <summary>
        /// Yields the references in a fixed order: URL, then the data tree, then each header. Each
        /// location is built by appending property labels to the given path.
        /// </summary>
        public IEnumerable<LocatedObject<object>> GetFormulaReferObjects(LocationIndicator location)
        {
            if (WebUrl is IFormulaReferObject)
            {
                yield return new LocatedObject<object>(WebUrl, location.AppendProperty(Resources.LocationIndicator_WebUrl));
            }

            foreach (var item in EnumFormulaReferObject(location.AppendProperty(PostData.GetNameDisplay()), PostData))
            {
                yield return item;
            }

            if (Header != null)
            {
                foreach (var item in Header)
                {
                    foreach (var header in EnumFormulaReferObject(location.AppendProperty(item.GetNameDisplay()), item))
                    {
                        yield return header;
                    }
                }
            }
        }

        public IEnumerable<LocatedObject<object>> EnumFormulaReferObject(LocationIndicator location, RequestHeaderSaveAndLoad requestHeaderSaveAndLoad)
        {
            if (requestHeaderSaveAndLoad.Type is IFormulaReferObject)
            {
                yield return new LocatedObject<object>(requestHeaderSaveAndLoad.Type, location.AppendProperty(Resources.RequestHeadersType));
            }

            if (requestHeaderSaveAndLoad.Value is IFormulaReferObject)
            {
                yield return new LocatedObject<object>(requestHeaderSaveAndLoad.Value, location.AppendProperty(Resources.RequestHeadersValue));
            }
        }

        /// <summary>
        /// Recurses by DataItemType. A ValueOrFormula item yields its data only if it is a formula.
        /// An Array yields its count formula and then each child. An Object yields its children
        /// labelled by name. A ListViewData item yields both of its fields. Array and Object items
        /// with null children yield nothing.
        /// </summary>
        public IEnumerable<LocatedObject<object>> EnumFormulaReferObject(LocationIndicator location, DataItem dataItem)
        {
            if (dataItem.DataItemType == DataItemType.ValueOrFormula)
            {
                if (dataItem.Data is IFormulaReferObject i)
                {
                    yield return new LocatedObject<object>(i, location.AppendProperty(Resources.LocationIndicator_Value));
                }
            }
            else if (dataItem.DataItemType == DataItemType.Array)
            {
                if (dataItem.Data is ArrayData arrayData && arrayData.Data != null)
                {
                    if (arrayData.Count is IFormulaReferObject i)
                    {
                        yield return new LocatedObject<object>(i, location.AppendProperty(Resources.LocationIndicator_Count));
                    }
                    int index = 0;
                    foreach (var item in arrayData.Data)
                    {
                        // Labels are 1-based: the second element is located under Value, then the
                        // count format filled with 2.
                        var enumerable = EnumFormulaReferObject(location.AppendProperty(Resources.LocationIndicator_Value).AppendProperty(string.Format(Resources.LocationIndicator_CountFormat, index + 1)), item);
                        foreach (var o in enumerable)
                        {
                            yield return o;
                        }
                        index++;
                    }
                }
            }
            else if (dataItem.DataItemType == DataItemType.Object)
            {
                if (dataItem.Data is ObjectData objectData && objectData.Data != null)
                {
                    foreach (var item in objectData.Data)
                    {
                        var enumerable = EnumFormulaReferObject(location.AppendProperty(Resources.LocationIndicator_Value).AppendProperty(item.GetNameDisplay()), item);
                        foreach (var o in enumerable)
                        {
                            yield return o;
                        }
                    }
                }
            }
            else if (dataItem.DataItemType == DataItemType.ListViewData)
            {
                if (dataItem.Data is ListViewData listViewData)
                {
                    if (listViewData.ListViewName is IFormulaReferObject i)
                    {
                        yield return new LocatedObject<object>(i, location.AppendProperty(Resources.LocationIndicator_ListViewName));
                    }

                    if (listViewData.ColumnName is IFormulaReferObject j)
                    {
                        yield return new LocatedObject<object>(j, location.AppendProperty(Resources.LocationIndicator_ColumnName));
                    }
                }
            }
        }
        /// <summary>
        /// Unlike the formula walk, this yields every text field even when it is null. The order is
        /// URL, data tree, headers, both callbacks and NewParameter.
        /// </summary>
        public IEnumerable<FindResultItem> EnumSearchableProperty(LocationIndicator location)
        {
            yield return new FindResultItem()
            {
                Location = location.AppendProperty(Resources.LocationIndicator_WebUrl),
                Value = WebUrl?.ToString()
            };

            foreach (var item in EnumSearchableProperty(location.AppendProperty(PostData.GetNameDisplay()), PostData))
            {
                yield return item;
            }

            if (Header != null)
            {
                foreach (var item in Header)
                {
                    foreach (var header in EnumSearchableProperty(location.AppendProperty(item.GetNameDisplay()), item))
                    {
                        yield return header;
                    }
                }
            }

            yield return new FindResultItem()
            {
                Location = location.AppendProperty(Resources.LocationIndicator_SuccessCallback),
                Value = SuccessCallback
            };

            yield return new FindResultItem()
            {
                Location = location.AppendProperty(Resources.LocationIndicator_ErrorCallback),
                Value = ErrorCallback
            };

            yield return new FindResultItem()
            {
                Location = location.AppendProperty(Resources.LocationIndicator_NewParameter),
                Value = NewParameter
            };
        }

        public IEnumerable<FindResultItem> EnumSearchableProperty(LocationIndicator location, RequestHeaderSaveAndLoad requestHeaderSaveAndLoad)
        {
            yield return new FindResultItem()
            {
                Location = location.AppendProperty(Resources.RequestHeadersType),
                Value = requestHeaderSaveAndLoad.Type.ToString()
            };

            yield return new FindResultItem()
            {
                Location = location.AppendProperty(Resources.RequestHeadersValue),
                Value = requestHeaderSaveAndLoad.Value.ToString()
            };
        }

        /// <summary>
        /// Each item yields its Name first and then fields by kind. An Array's count is yielded
        /// even when it has no children, because only the child loop checks for null.
        /// </summary>
        public IEnumerable<FindResultItem> EnumSearchableProperty(LocationIndicator location, DataItem dataItem)
        {
            yield return new FindResultItem()
            {
                Location = location.AppendProperty(Resources.LocationIndicator_Name),
                Value = dataItem.Name
            };

            if (dataItem.DataItemType == DataItemType.ValueOrFormula)
            {
                yield return new FindResultItem()
                {
                    Location = location.AppendProperty(Resources.LocationIndicator_Value),
                    Value = dataItem.Data?.ToString()
                };
            }
            else if (dataItem.DataItemType == DataItemType.Array)
            {
                if (dataItem.Data is ArrayData arrayData)
                {
                    yield return new FindResultItem()
                    {
                        Location = location.AppendProperty(Resources.LocationIndicator_Count),
                        Value = arrayData.Count?.ToString()
                    };

                    if (arrayData.Data != null)
                    {
                        int index = 0;
                        foreach (var item in arrayData.Data)
                        {
                            var enumerable = EnumSearchableProperty(location.AppendProperty(Resources.LocationIndicator_Value)
                                .AppendProperty(string.Format(Resources.LocationIndicator_CountFormat, index + 1)), item);
                            foreach (var o in enumerable)
                            {
                                yield return o;
                            }
                            index++;
                        }
                    }
                }

            }
            else if (dataItem.DataItemType == DataItemType.Object)
            {
                if (dataItem.Data is ObjectData objectData && objectData.Data != null)
                {
                    foreach (var item in objectData.Data)
                    {
                        var enumerable = EnumSearchableProperty(location.AppendProperty(Resources.LocationIndicator_Value).AppendProperty(item.GetNameDisplay()), item);
                        foreach (var o in enumerable)
                        {
                            yield return o;
                        }
                    }
                }
            }
            else if (dataItem.DataItemType == DataItemType.ListViewData)
            {
                if (dataItem.Data is ListViewData listViewData)
                {
                    yield return new FindResultItem()
                    {
                        Location = location.AppendProperty(Resources.LocationIndicator_ListViewName),
                        Value = listViewData.ListViewName?.ToString()
                    };

                    yield return new FindResultItem()
                    {
                        Location = location.AppendProperty(Resources.LocationIndicator_ColumnName),
                        Value = listViewData.ColumnName?.ToString()
                    };
                }
            }
        }

        public override string ToString()
        {
            return Resources.PostDataCommand_Name;
        }

        private string GetTargetUrl(IServerCommandExecuteContext dataContext, string targetUrl)
        {
            targetUrl = targetUrl.Trim();
            if (!targetUrl.ToLower().StartsWith("http://") && !targetUrl.ToLower().StartsWith("https://"))
            {
                targetUrl = dataContext.AppBaseUrl.TrimEnd('/') + "/" + targetUrl.TrimStart('/');
            }
            // Only GET and DELETE carry the data in the URL. POST and PUT send it as a body
            // instead.
            if (Method == HttpMethod.GET || Method == HttpMethod.DELETE)
            {
                Uri uri = new Uri(targetUrl);
                string queryString = GetQueryString(dataContext);
                if (!string.IsNullOrEmpty(queryString))
                {
                    targetUrl = uri.GetLeftPart(UriPartial.Query) + (string.IsNullOrEmpty(uri.Query) ? "?" : "&") + queryString;
                }
            }

            return targetUrl;
        }

        /// <summary>
        /// Adds every configured header to the client's request headers without validation. Names
        /// that the request-header collection refuses, such as Content-Type, are not added there
        /// and are handled by GetPostDataContent on the body.
        /// </summary>
        private void AddHttpHeader(IServerCommandExecuteContext dataContext, HttpClient httpClient)
        {
            Header?.ForEach(h =>
            {
                httpClient.DefaultRequestHeaders.TryAddWithoutValidation(dataContext.EvaluateFormula(h.Type)?.ToString(), dataContext.EvaluateFormula(h.Value)?.ToString());
            });
        }

        /// <summary>
        /// Creates a new handler and client for each call, and both are disposed when the method
        /// returns. AddHttpHeader must run before GetPostDataContent, because the latter checks the
        /// client headers to avoid putting a header on both the client and the body.
        /// </summary>
        private async Task<HttpResponseMessage> PostRequest(IServerCommandExecuteContext dataContext, string targetUrl)
        {
            _ = dataContext.Log.AppendLine(Resources.Log_HttpMethodIs, Method.ToString());
            HttpResponseMessage httpResponseMessage = null;

            // 只接受通过校验的服务器证书
            var httpMessageHandler = new HttpClientHandler
            {
                ServerCertificateCustomValidationCallback = (message, certificate, chain, errors) => errors == SslPolicyErrors.None,
                AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate,
            };
            using (HttpClient httpClient = new HttpClient(httpMessageHandler))
            {
                AddHttpHeader(dataContext, httpClient);
                if (Method == HttpMethod.GET)
                {
                    httpResponseMessage = await httpClient.GetAsync(targetUrl);
                }
                else if (Method == HttpMethod.POST)
                {
                    // 构造 HTTP Post 请求体 PostDataContent
                    HttpContent postDataContent = GetPostDataContent(dataContext, httpClient);
                    // Blocks to read the body once so it can be logged before sending.
                    _ = dataContext.Log.AppendLine(Resources.Log_PostDataIs, postDataContent?.ReadAsStringAsync().Result);
                    httpResponseMessage = await httpClient.PostAsync(targetUrl, postDataContent);
                }
                else if (Method == HttpMethod.PUT)
                {
                    // 构造 HTTP Put 请求体 PostDataContent
                    HttpContent postDataContent = GetPostDataContent(dataContext, httpClient);
                    _ = dataContext.Log.AppendLine(Resources.Log_PostDataIs, postDataContent?.ReadAsStringAsync().Result);
                    httpResponseMessage = await httpClient.PutAsync(targetUrl, postDataContent);
                }
                else if (Method == HttpMethod.DELETE)
                {
                    httpResponseMessage = await httpClient.DeleteAsync(targetUrl);
                }

                // The response stays null only when Method matches none of the four branches.
                if (httpResponseMessage != null)
                {
                    // Flattens the status line and headers onto one log line.
                    _ = dataContext.Log.AppendLine(httpResponseMessage.ToString().Replace(Environment.NewLine, " "));
                }
                return httpResponseMessage;
            }
        }


        public async Task<ExecuteResult> ExecuteAsync(IServerCommandExecuteContext dataContext)
        {
            // The URL must evaluate to a non-empty string. Non-string results such as numbers are
            // rejected too.
            if (!(dataContext.EvaluateFormula(WebUrl) is string targetUrl) || string.IsNullOrEmpty(targetUrl))
            {
                return new ExecuteResult { ErrCode = 500, Message = Resources.WebUrlCantEmpty };
            }
            // This runs before the try block, so an exception thrown while building the URL or
            // query string is not turned into an ErrCode 500 result here.
            targetUrl = GetTargetUrl(dataContext, targetUrl);
            _ = dataContext.Log.AppendLine(Resources.Log_TargetUrlIs, targetUrl);

            try
            {
                // Any exception while sending or reading the reply, including a rejected
                // certificate, becomes ErrCode 500 with the exception message.
                HttpResponseMessage response = await PostRequest(dataContext, targetUrl);

                HttpContent responseContent = response.Content;
                // 假如返回响应久等200，OK，则
                if (response.IsSuccessStatusCode)
                {
                    if (!string.IsNullOrEmpty(NewParameter))
                    {
                        // 获取的结果，可能是json，也可能是字符串形式的数据
                        if (responseContent.Headers.ContentType != null)
                        {
                            // The media type chooses how to read the body. text/plain is read as
                            // text, possibly parsed as JSON. application/json is parsed as JSON.
                            // Any other type is returned as a raw stream. A response with no
                            // content type takes the text path.
                            if (responseContent.Headers.ContentType.MediaType.Contains("text/plain"))
                            {
                                dataContext.Parameters[NewParameter] = await GetResultFromTextResponseAsync(responseContent);
                            }
                            else if (responseContent.Headers.ContentType.MediaType.Contains("application/json"))
                            {
                                dataContext.Parameters[NewParameter] = await GetResultFromJsonResponseAsync(responseContent);
                            }
                            else
                            {
                                dataContext.Parameters[NewParameter] = await GetResultFromFileResponseAsync(responseContent);
                            }

                        }
                        else
                        {
                            dataContext.Parameters[NewParameter] = await GetResultFromTextResponseAsync(responseContent);
                        }
                    }
                    return new ExecuteResult();
                }
                else
                {
                    // A non-success status becomes the error code, the body text becomes the
                    // message, and NewParameter is left unset.
                    return new ExecuteResult
                    {
                        ErrCode = (int)response.StatusCode,
                        Message = await responseContent.ReadAsStringAsync()
                    };
                }
            }
            catch (Exception e)
            {
                return new ExecuteResult { ErrCode = 500, Message = e.Message };
            }
        }


        /// <summary>
        /// Parses text as JSON only if it starts and ends with matching braces or brackets. For
        /// example, "{"a":1}" becomes a parsed object, while "hello" stays a string. Leading
        /// whitespace keeps the value as text, and malformed bracketed text throws.
        /// </summary>
        private async Task<object> GetResultFromTextResponseAsync(HttpContent httpContent)
        {
            string text = await httpContent.ReadAsStringAsync();
            if ((text.StartsWith("{") && text.EndsWith("}")) || (text.StartsWith("[") && text.EndsWith("]")))
            {
                return JsonConvert.DeserializeObject(text);
            }
            return text;
        }



        private async Task<object> GetResultFromJsonResponseAsync(HttpContent httpContent)
        {
            return JsonConvert.DeserializeObject(await httpContent.ReadAsStringAsync());
        }



        private async Task<Stream> GetResultFromFileResponseAsync(HttpContent httpContent)
        {
            return await httpContent.ReadAsStreamAsync();
        }

        #region HttpPost

        /// <summary>
        /// ValueOrFormula data is sent as JSON. Object and Array data go as JSON when the evaluated
        /// value is null or stringified, and as a URL-encoded form otherwise. Other kinds give null
        /// content.
        /// </summary>
        private HttpContent GetPostDataContent(IServerCommandExecuteContext dataContext, HttpClient httpClient)
        {
            HttpContent httpContent = null;
            if (PostData.DataItemType == DataItemType.ValueOrFormula)
            {
                httpContent = JsonContent.Create(EvaluateItemData(dataContext, PostData));
            }
            else if (PostData.DataItemType == DataItemType.Object || PostData.DataItemType == DataItemType.Array)
            {
                IContainsDataItems postData = PostData.Data as IContainsDataItems;
                var evaluateData = EvaluateItemData(dataContext, PostData);
                if (evaluateData == null || postData.IsStringify)
                {
                    httpContent = JsonContent.Create(evaluateData);
                }
                else
                {
                    List<KeyValuePair<string, string>> keyValuePairs = new List<KeyValuePair<string, string>>();
                    // Each key and value is URL-encoded separately. For example, {a:1, b:{c:"x"}}
                    // becomes "a=1&b%5Bc%5D=x".
                    ConvertJsonDataToFormData(evaluateData, "", keyValuePairs);
                    var content = keyValuePairs.Select(i => WebUtility.UrlEncode(i.Key) + "=" + WebUtility.UrlEncode(i.Value));
                    httpContent = new StringContent(string.Join("&", content), null, "application/x-www-form-urlencoded");
                }
            }
            // A header named exactly "Content-Type" replaces the body's content type. Any other
            // header goes on the body only if the client headers lack it, which after
            // AddHttpHeader means only headers that the request collection refused.
            Header?.ForEach(h =>
            {
                if (dataContext.EvaluateFormula(h.Type)?.ToString() == "Content-Type")
                {
                    // MediaTypeHeaderValue.Parse throws on a malformed value, and ExecuteAsync
                    // reports that as a 500 error.
                    httpContent?.Headers.ContentType = MediaTypeHeaderValue.Parse(dataContext.EvaluateFormula(h.Value)?.ToString());
                }
                else
                {
                    // https://stackoverflow.com/questions/58251795/httpclient-setcontenttype-vs-contentheaders-contenttype-parameter
                    // 不知道怎么回事，在.net 6 之前，切换 content-type 是会报错的，于是先使用 content.headers 增加默认的header，
                    // 但是对于 client 本身，自定义的 header 是可以的
                    if (!httpClient.DefaultRequestHeaders.Contains(dataContext.EvaluateFormula(h.Type)?.ToString()))
                    {
                        _ = httpContent?.Headers.TryAddWithoutValidation(dataContext.EvaluateFormula(h.Type)?.ToString(), dataContext.EvaluateFormula(h.Value)?.ToString());
                    }
                }
            });
            return httpContent;
        }
        /// <summary>
        /// Flattens nested dictionaries and lists into bracketed form keys. Dictionary entries nest
        /// as "a[b]". Containers inside lists take an index, "a[0]", while scalars in a list repeat
        /// "a[]". For example, {tags:["x","y"], items:[{id:1}]} gives tags[]=x, tags[]=y and
        /// items[0][id]=1. Null values become empty strings.
        /// </summary>
        private void ConvertJsonDataToFormData(object jsonData, string keyName, List<KeyValuePair<string, string>> result)
        {
            if (jsonData == null)
            {
                return;
            }

            var dic = jsonData as Dictionary<string, object>;
            if (dic != null)
            {
                foreach (var keyValuePair in dic)
                {
                    var key = string.IsNullOrEmpty(keyName) ? keyValuePair.Key : keyName + "[" + keyValuePair.Key + "]";
                    var value = keyValuePair.Value;
                    // Only the two container types that EvaluateItemData builds are recursed into;
                    // values of any other type are treated as scalars.
                    if (value is Dictionary<string, object> || value is List<object>)
                    {
                        ConvertJsonDataToFormData(value, key, result);
                    }
                    else
                    {
                        string v = GetStringFromSimpleData(value) ?? string.Empty;
                        result.Add(new KeyValuePair<string, string>(key, v));
                    }

                }
            }
            else
            {
                List<object> list = jsonData as List<object>;
                if (list != null)
                {
                    foreach ((object value, int i) in list.Select((value, i) => (value, i)))
                    {
                        if (value is Dictionary<string, object> || value is List<object>)
                        {
                            ConvertJsonDataToFormData(value, $"{keyName}[{i}]", result);
                        }
                        else
                        {
                            string v = GetStringFromSimpleData(value) ?? string.Empty;
                            result.Add(new KeyValuePair<string, string>($"{keyName}[]", v));
                        }
                    }
                }
                else
                {
                    // jsonData 既不是 dictionary 也不是 list，则什么都不用做
                }
            }



        }

        /// <summary>
        /// Bools go through JSON so that true becomes "true" instead of "True". Null stays null so
        /// that callers can substitute their own default.
        /// </summary>
        private string GetStringFromSimpleData(object data)
        {
            // 把一个数据类型几个的简单类型转成 string
            if (data == null)
            {
                return null;
            }
            else if (data is string text)
            {
                return text;
            }
            else if (data is bool)
            {
                return JsonConvert.SerializeObject(data);
            }
            else
            {
                return data.ToString();
            }
        }

        /// <summary>
        /// Mirrors GetPostDataContent for URLs. A single value or stringified JSON is returned as
        /// raw text, ListViewData gives null so nothing is appended, and other data becomes encoded
        /// pairs.
        /// </summary>
        private string GetQueryString(IServerCommandExecuteContext dataContext)
        {
            if (PostData.DataItemType == DataItemType.ValueOrFormula)
            {
                return GetStringFromSimpleData(EvaluateItemData(dataContext, PostData));
            }
            else if (PostData.DataItemType == DataItemType.Object || PostData.DataItemType == DataItemType.Array)
            {
                IContainsDataItems postData = PostData.Data as IContainsDataItems;
                var evaluateData = EvaluateItemData(dataContext, PostData);
                if (evaluateData == null || postData.IsStringify)
                {
                    return GetStringFromSimpleData(evaluateData);
                }
                else
                {
                    // The collection from ParseQueryString encodes on ToString; for example,
                    // {id:5, name:"a b"} gives "id=5&name=a+b".
                    var collection = HttpUtility.ParseQueryString("");
                    List<KeyValuePair<string, string>> keyValuePairs = new List<KeyValuePair<string, string>>();
                    ConvertJsonDataToFormData(evaluateData, "", keyValuePairs);
                    foreach (var item in keyValuePairs)
                    {
                        collection.Add(item.Key, item.Value);
                    }
                    return collection.ToString();
                }
            }
            return null;
        }
        /// <summary>
        /// Dispatches on the payload's runtime type, not on DataItemType. ObjectData becomes a
        /// dictionary keyed by child Name, and ArrayData becomes a list; each can be serialized to
        /// JSON text when stringified. Anything else is evaluated as a formula.
        /// </summary>
        private object EvaluateItemData(IServerCommandExecuteContext dataContext, DataItem dataItem)
        {
            if (dataItem.Data is ObjectData objectData)
            {
                Dictionary<string, object> dict = new Dictionary<string, object>();
                if (objectData.Data != null)
                {
                    foreach (DataItem objDataItem in objectData.Data)
                    {
                        // Dictionary.Add throws if two children share a name or a name is null.
                        dict.Add(objDataItem.Name, EvaluateItemData(dataContext, objDataItem));
                    }
                }
                if (objectData.IsStringify)
                {
                    return JsonConvert.SerializeObject(dict);
                }
                return dict;
            }
            else
            {
                if (dataItem.Data is ArrayData arrayData)
                {
                    var list = GetArrayDataList(dataContext, arrayData);
                    if (arrayData.IsStringify)
                    {
                        return JsonConvert.SerializeObject(list);
                    }

                    return list;
                }
            }
            return dataContext.EvaluateFormula(dataItem.Data);
        }

        /// <summary>
        /// In Auto mode, every child is evaluated in order. In Count mode, the evaluated count
        /// decides the length: with two children and a count of 4 the result is [c0, c1, c0, c0],
        /// and with a count of 1 the second child is dropped. A count that does not parse as an
        /// integer, a count of zero or less, or any other mode gives an empty list.
        /// </summary>
        private List<object> GetArrayDataList(IServerCommandExecuteContext dataContext, ArrayData arrayData)
        {
            List<object> items = new List<object>();
            if (arrayData.Data != null)
            {
                if (arrayData.CountMode == ArrayCountMode.Auto)
                {
                    foreach (DataItem item in arrayData.Data)
                    {
                        items.Add(EvaluateItemData(dataContext, item));
                    }
                }
                else if (arrayData.CountMode == ArrayCountMode.Count)
                {
                    List<DataItem> list = arrayData.Data.ToList();
                    if (int.TryParse(dataContext.EvaluateFormula(arrayData.Count)?.ToString(), out int num))
                    {
                        for (var i = 0; i < num; i++)
                        {
                            if (i < list.Count)
                            {
                                items.Add(EvaluateItemData(dataContext, list[i]));
                            }
                            else
                            {
                                items.Add(EvaluateItemData(dataContext, list[0]));
                            }
                        }
                    }
                }
            }
            return items;
        }

        #endregion

        /// <summary>
        /// Declares NewParameter as a generated parameter so that later commands can refer to it.
        /// </summary>
        public IEnumerable<GenerateParam> GetGenerateParams()
        {
            yield return new GenerateNormalParam { ParamName = NewParameter };
        }
    }
}
