// Stand-in for the host's server command context: what a server command sees of the request it runs in.
using System;
using System.Collections.Generic;
using GrapeCity.Forguncy.Commands;
using GrapeCity.Forguncy.ServerApi;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;

namespace PluginHost
{
    public class ServerCommandContext : IServerCommandExecuteContext
    {
        public ServerCommandContext(HttpContext context, string commandName, ParameterDictionary parameters)
        {
            Context = context;
            CurrentServerCommandName = commandName;
            Parameters = parameters;
        }

        /// <summary>
        /// A string "=name" reads the parameter called name; any other value is its own result.
        /// </summary>
        public object EvaluateFormula(object formula)
        {
            if (formula is string text && text.StartsWith("="))
            {
                return Parameters[text.Substring(1)];
            }
            return formula;
        }

        public IDictionary<string, object> Parameters { get; }

        public string AppBaseUrl => $"{Context.Request.Scheme}://{Context.Request.Host}{Context.Request.PathBase}/";

        public HttpContext Context { get; }

        public ICacheService CacheService => ServiceProvider.GetRequiredService<ICacheService>();

        public IUserInfos UserInfos => ServiceProvider.GetRequiredService<IUserInfos>();

        public string CurrentServerCommandName { get; }

        public IServiceProvider ServiceProvider => Context.RequestServices;

        public ServerCommandLog Log { get; } = new ServerCommandLog();
    }

    /// <summary>
    /// The command's parameters; reading a name that was never set gives null.
    /// </summary>
    public class ParameterDictionary : Dictionary<string, object>, IDictionary<string, object>
    {
        public ParameterDictionary() : base(StringComparer.OrdinalIgnoreCase)
        {
        }

        object IDictionary<string, object>.this[string key]
        {
            get => TryGetValue(key, out var value) ? value : null;
            set => this[key] = value;
        }
    }
}
