/*
 * Tests PostDataCommand in two ways. The first group runs it through a host: a command JSON built
 * by Item, Container and Command is merged into commands.json as "Request", then posted with
 * parameters, while an EchoServer peer reports what arrived; the answer saved to the Result
 * parameter is then checked. The second group builds a PostDataCommand object directly and checks
 * its designer, its formula and search walks, and the body editor view model, with no host.
 * Body(...) is the shared request body, and its stringify flag chooses between JSON and form
 * encoding.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using GrapeCity.Forguncy.Commands;
using GrapeCity.Forguncy.Plugin;
using Newtonsoft.Json.Linq;
using PostDataToWebApi;
using PostDataToWebApi.Controls;
using Xunit;

namespace Plugins.Tests
{
    public class PostDataToWebApiTests
    {
        private const string CommandType = "PostDataToWebApi.PostDataCommand, PostDataToWebApi";

        /// <summary>
        /// Builds one data item as JSON. Name is null for array elements and the body root,
        /// DataItemType is the type name as a string, and Data is either a plain value such as the
        /// formula text "=Name" or a nested container; null data becomes an explicit JSON null.
        /// </summary>
        private static JObject Item(string name, string type, object data) => new JObject { ["Name"] = name, ["DataItemType"] = type, ["Data"] = data == null ? JValue.CreateNull() : JToken.FromObject(data) };

        /// <summary>
        /// $type names the container class so the deserializer creates ObjectData or ArrayData, and
        /// IsStringify chooses a JSON body over form encoding.
        /// </summary>
        private static JObject Container(string type, bool stringify, params JObject[] items) => new JObject
        {
            ["$type"] = $"PostDataToWebApi.{type}Data, PostDataToWebApi",
            ["IsStringify"] = stringify,
            ["Data"] = new JArray(items)
        };

        /// <summary>
        /// A request body { name, tags: [first, second], address: { city } } whose values come from parameters.
        /// </summary>
        private static JObject Body(bool stringify) => Item(null, "Object", Container("Object", stringify,
            Item("name", "ValueOrFormula", "=Name"),
            Item("tags", "Array", Container("Array", false, Item(null, "ValueOrFormula", "=First"), Item(null, "ValueOrFormula", "second"))),
            Item("address", "Object", Container("Object", false, Item("city", "ValueOrFormula", "Paris")))));

        /// <summary>
        /// url defaults to the formula "=Url", so most tests pass the peer's address as the Url
        /// parameter, and the answer is saved to the parameter named Result.
        /// </summary>
        private static JObject Command(string method, JObject postData, string url = "=Url", JArray header = null) => new JObject
        {
            ["$type"] = CommandType,
            ["WebUrl"] = url,
            ["Method"] = method,
            ["PostData"] = postData,
            ["Header"] = header,
            ["NewParameter"] = "Result"
        };

        /// <summary>
        /// The host is disposed before the caller asserts, which is fine because the caller only
        /// reads the returned JObject.
        /// </summary>
        private static async Task<JObject> RunAsync(JObject command, params (string, string)[] parameters)
        {
            await using var host = await TestHost.StartAsync(new JObject { ["Request"] = command });
            return await host.PostAsync("Request", parameters);
        }

        [Fact]
        public async Task PostsAStringifiedObjectAsJsonAndStoresTheJsonAnswer()
        {
            await using var peer = await EchoServer.StartAsync();

            // With Name=Ann and First=a the two formulas resolve, while "second" and "Paris" are
            // literals.
            var result = await RunAsync(Command("POST", Body(true)), ("Url", peer.BaseUrl + "echo"), ("Name", "Ann"), ("First", "a"));

            var echo = result["Parameters"]["Result"];
            Assert.Equal(0, (int)result["ErrCode"]);
            Assert.Equal("POST", (string)echo["method"]);
            Assert.StartsWith("application/json", (string)echo["contentType"]);
            Assert.Equal("{\"name\":\"Ann\",\"tags\":[\"a\",\"second\"],\"address\":{\"city\":\"Paris\"}}", JToken.Parse((string)echo["body"]).ToString());
        }

        [Fact]
        public async Task PostsAnObjectAsFormDataWithNestedKeys()
        {
            await using var peer = await EchoServer.StartAsync();

            // With stringify off the same body is form encoded: array values repeat under tags[],
            // object members become address[city], and the brackets are sent as %5B and %5D.
            var result = await RunAsync(Command("POST", Body(false)), ("Url", peer.BaseUrl + "echo"), ("Name", "Ann"), ("First", "a"));

            var echo = result["Parameters"]["Result"];
            Assert.StartsWith("application/x-www-form-urlencoded", (string)echo["contentType"]);
            Assert.Equal("name=Ann&tags%5B%5D=a&tags%5B%5D=second&address%5Bcity%5D=Paris", (string)echo["body"]);
        }

        [Fact]
        public async Task PutsAValueItemAsJsonAndAnArrayOfACountAsFormData()
        {
            await using var peer = await EchoServer.StartAsync();
            var array = Item(null, "Array", Container("Array", false, Item(null, "ValueOrFormula", "=First"), Item(null, "ValueOrFormula", "b")));
            // CountMode "Count" with Count "=Count" sizes the array from the Count parameter; with
            // Count 3 and two elements the values repeat in order, giving a, b, a.
            array["Data"]["CountMode"] = "Count";
            array["Data"]["Count"] = "=Count";

            var value = await RunAsync(Command("PUT", Item(null, "ValueOrFormula", "=Name")), ("Url", peer.BaseUrl + "echo"), ("Name", "Ann"));
            var list = await RunAsync(Command("PUT", array), ("Url", peer.BaseUrl + "echo"), ("First", "a"), ("Count", "3"));

            Assert.Equal("PUT", (string)value["Parameters"]["Result"]["method"]);
            // A single value item is sent as a JSON string, so the body is "Ann" including its
            // quotes.
            Assert.Equal("\"Ann\"", (string)value["Parameters"]["Result"]["body"]);
            // The root array has no name, so each key is only the encoded "[]".
            Assert.Equal("%5B%5D=a&%5B%5D=b&%5B%5D=a", (string)list["Parameters"]["Result"]["body"]);
        }

        [Theory]
        [InlineData("GET")]
        [InlineData("DELETE")]
        public async Task GetAndDeleteSendTheBodyAsTheQueryString(string method)
        {
            await using var peer = await EchoServer.StartAsync();

            var result = await RunAsync(Command(method, Body(false)), ("Url", peer.BaseUrl + "echo?page=2"), ("Name", "Ann"), ("First", "a"));

            var echo = result["Parameters"]["Result"];
            Assert.Equal(method, (string)echo["method"]);
            Assert.Equal("?page=2&name=Ann&tags%5b%5d=a&tags%5b%5d=second&address%5bcity%5d=Paris", (string)echo["query"]);
            Assert.Equal("", (string)echo["body"]);
        }

        [Fact]
        public async Task SendsHeadersAndAContentTypeHeaderSetsTheBodyType()
        {
            await using var peer = await EchoServer.StartAsync();
            // Type is the header name and Value a literal or a formula; the Content-Type entry
            // replaces the application/json that Body(true) would otherwise get.
            var header = new JArray
            {
                new JObject { ["Type"] = "Authorization", ["Value"] = "=Token" },
                new JObject { ["Type"] = "X-Custom", ["Value"] = "custom value" },
                new JObject { ["Type"] = "Content-Type", ["Value"] = "text/json; charset=utf-8" }
            };

            var result = await RunAsync(Command("POST", Body(true), header: header), ("Url", peer.BaseUrl + "echo"), ("Token", "Bearer abc"));

            var echo = result["Parameters"]["Result"];
            Assert.Equal("Bearer abc", (string)echo["authorization"]);
            Assert.Equal("custom value", (string)echo["custom"]);
            Assert.Equal("text/json; charset=utf-8", (string)echo["contentType"]);
        }

        [Fact]
        public async Task AUrlRelativeToTheAppReachesTheAppItself()
        {
            // A URL starting with "/" reaches the running host itself, so the GET calls its own
            // GetFileFileName command with FilePath in the query, and that command's JSON answer
            // is nested under Result.
            var result = await RunAsync(Command("GET", Item(null, "Object", Container("Object", false, Item("FilePath", "ValueOrFormula", "/tmp/some.file"))), url: "/ServerCommand/GetFileFileName"));

            Assert.Equal("some.file", (string)result["Parameters"]["Result"]["Parameters"]["FileName"]);
        }

        [Fact]
        public async Task TextAndFileAnswersAreStoredAsTextAndStream()
        {
            await using var peer = await EchoServer.StartAsync();

            // Null data means no body or query is sent, so only the peer's answer matters here.
            var text = await RunAsync(Command("GET", Item(null, "ValueOrFormula", null)), ("Url", peer.BaseUrl + "text"));
            var file = await RunAsync(Command("GET", Item(null, "ValueOrFormula", null)), ("Url", peer.BaseUrl + "file"));

            // A text answer is stored as a string, and a file answer is stored as a stream that
            // comes back in the JSON answer as base64.
            Assert.Equal("plain answer", (string)text["Parameters"]["Result"]);
            Assert.Equal(new byte[] { 1, 2, 3 }, Convert.FromBase64String((string)file["Parameters"]["Result"]));
        }

        [Fact]
        public async Task AnErrorStatusBecomesTheErrorCodeWithTheBodyAsMessage()
        {
            await using var peer = await EchoServer.StartAsync();

            // The peer's fail route answers 400 with body "bad input", so the status becomes
            // ErrCode and the body becomes Message.
            var result = await RunAsync(Command("POST", Body(true)), ("Url", peer.BaseUrl + "fail"));

            Assert.Equal(400, (int)result["ErrCode"]);
            Assert.Equal("bad input", (string)result["Message"]);
        }

        [Fact]
        public async Task AServerWhoseCertificateFailsValidationIsNotSentTo()
        {
            // The https peer's certificate fails validation, so the request is never sent: ErrCode
            // is 500 and Result stays absent from Parameters.
            await using var peer = await EchoServer.StartAsync(https: true);

            var result = await RunAsync(Command("POST", Body(true)), ("Url", peer.BaseUrl + "echo"), ("Name", "Ann"));

            Assert.StartsWith("https://", peer.BaseUrl);
            Assert.Equal(500, (int)result["ErrCode"]);
            Assert.Null(result["Parameters"]["Result"]);
        }

        [Fact]
        public async Task AnEmptyUrlGivesError500()
        {
            // The formula "=Url" resolves to an empty string here, and the message is compared
            // exactly as written.
            var result = await RunAsync(Command("POST", Body(true)), ("Url", ""));

            Assert.Equal(500, (int)result["ErrCode"]);
            Assert.Equal("URL不能为空。", (string)result["Message"]);
        }

        /// <summary>
        /// Holds a formula's text and returns it from ToString, so the walks and assertions below
        /// see values such as "=A1".
        /// </summary>
        private class Formula : IFormulaReferObject
        {
            public Formula(string text) => Text = text;
            public string Text { get; }
            public override string ToString() => Text;
        }

        /// <summary>
        /// url is typed object so tests can pass null, a plain string or a Formula. The body is {
        /// id: =A1, rows: an array counted by =B1 with one ListViewData item }, plus one
        /// Authorization header taken from =Token.
        /// </summary>
        private static PostDataCommand DesignedCommand(object url) => new PostDataCommand
        {
            WebUrl = url,
            PostData = new DataItem(null, DataItemType.Object, new ObjectData
            {
                Data = new List<DataItem>
                {
                    new DataItem("id", DataItemType.ValueOrFormula, new Formula("=A1")),
                    new DataItem("rows", DataItemType.Array, new ArrayData { Count = new Formula("=B1"), Data = new List<DataItem> { new DataItem(null, DataItemType.ListViewData, new ListViewData { ListViewName = new Formula("=LV"), ColumnName = "Col" }) } })
                }
            }),
            Header = new List<RequestHeaderSaveAndLoad> { new RequestHeaderSaveAndLoad { Type = "Authorization", Value = new Formula("=Token") } },
            NewParameter = "Result"
        };

        /// <summary>
        /// The designer the host creates from the command's [Designer] attribute.
        /// </summary>
        private static CommandDesigner DesignerOf(Command command)
        {
            // Single() requires exactly one DesignerAttribute, and Type.GetType resolves its
            // assembly-qualified type name.
            var name = TypeDescriptor.GetAttributes(command).OfType<DesignerAttribute>().Single().DesignerTypeName;
            var designer = (CommandDesigner)Activator.CreateInstance(Type.GetType(name));
            // The designer works on the command it is given, so Command must be set before checks
            // or tags are read.
            designer.Command = command;
            return designer;
        }

        [Fact]
        public void TheDesignerChecksTheUrlAndGivesSearchTags()
        {
            // A null URL gives exactly one Error, while a literal URL gives none.
            var designer = DesignerOf(DesignedCommand(null));
            var withUrl = DesignerOf(DesignedCommand("http://example.test/"));

            var error = ((ICommandChecker)designer).CheckCommandErrors(new DesignerContext()).Single();
            Assert.Equal(ForguncyErrorType.Error, error.ErrorType);
            Assert.Equal("URL不能为空。", error.Message);
            Assert.Empty(((ICommandChecker)withUrl).CheckCommandErrors(new DesignerContext()));
            Assert.Equal(new[] { "httprequest" }, designer.GetSearchTags());
        }

        [Fact]
        public void FormulaReferencesAndSearchablePropertiesWalkUrlBodyAndHeaders()
        {
            var command = DesignedCommand(new Formula("=Url"));

            // Formula objects come in order: first the URL, then the body depth-first, then the
            // headers. Location is a slash-separated path of display names.
            var formulas = command.GetFormulaReferObjects(new LocationIndicator()).Select(o => (o.Object.ToString(), o.Location.ToString()));
            var searchable = command.EnumSearchableProperty(new LocationIndicator()).Select(o => (o.Location.ToString(), o.Value)).ToList();

            Assert.Equal(new[]
            {
                ("=Url", "URL"),
                ("=A1", "请求数据/值/id/值"),
                ("=B1", "请求数据/值/rows/数量"),
                ("=LV", "请求数据/值/rows/值/第1项/表格名"),
                ("=Token", "Authorization/请求头值")
            }, formulas);
            // ColumnName "Col" is plain text, so it shows up among the searchable values but not
            // among the formulas.
            Assert.Contains(("请求数据/值/rows/值/第1项/列名", "Col"), searchable);
            Assert.Contains(("Authorization/请求头类型", "Authorization"), searchable);
            Assert.Contains(("结果保存到参数", "Result"), searchable);
            // The URL is the first searchable property.
            Assert.Equal("=Url", searchable[0].Value);
            // NewParameter produces exactly one generated parameter, named Result.
            Assert.Equal("Result", ((IServerCommandParamGenerator)command).GetGenerateParams().Single().ParamName);
        }

        [Fact]
        public void TheBodyEditorLoadsEditsAndGivesBackTheItems()
        {
            var command = DesignedCommand("http://example.test/");
            var editor = new EditDataViewModel(command.PostData, new DesignerContext(), CommandScope.Server);

            editor.SelectedItem = editor.Items[0];
            editor.AddItem();
            editor.SelectedItem.Name = "note";
            editor.SelectedItem.Value.Value = "=Note";
            editor.IsStringify = true;
            // After the insert, rows is at index 2.
            var rows = editor.Items[2];
            // A nested editor is built from the rows item's model, context and scope; ReplaceItem
            // then writes its changed Count back into the parent.
            var nested = new EditDataViewModel(rows.Model, rows.Context, rows.Scope);
            nested.Count = "2";
            editor.ReplaceItem(rows, nested);
            // Model rebuilds the DataItem from the editor's current state, including the nested
            // change and IsStringify.
            var body = editor.Model;

            var data = (ObjectData)body.Data;
            Assert.True(data.IsStringify);
            Assert.Equal(new[] { "id", "note", "rows" }, data.Data.Select(d => d.Name));
            Assert.Equal("=Note", data.Data.ElementAt(1).Data);
            Assert.Equal("2", ((ArrayData)data.Data.ElementAt(2).Data).Count);
            Assert.Equal("Col", ((ListViewData)((ArrayData)data.Data.ElementAt(2).Data).Data.Single().Data).ColumnName);
            // The ListViewData choice is offered in Form scope but not in Server scope.
            Assert.DoesNotContain(editor.DataItemTypes, t => t.Key == DataItemType.ListViewData);
            Assert.Contains(new EditDataViewModel(null, null, CommandScope.Form).DataItemTypes, t => t.Key == DataItemType.ListViewData && t.Value == "表格列数据");
        }
    }
}
