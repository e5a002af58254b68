using System;
using FormsConsole;
using IdentityModel.OidcClient.Browser;
using SYSAREN.Mobile;
using Xamarin.Forms;

// The console head, the counterpart of the Android head's MainActivity: starts the stand-in
// platform, registers the browser the BelteVex sign-in opens, and runs the app until "quit".
var platform = ConsolePlatform.Init(ErrorHandler.HandleException);
DependencyService.Register<IBrowser, ConsoleBrowser>();
platform.Start(() => new App());
platform.RunConsole(Console.In, Console.Out);
