// Builds the plug-in host app from the command-line arguments, then runs it.
PluginHost.PluginHostApp.Build(args).Run();
