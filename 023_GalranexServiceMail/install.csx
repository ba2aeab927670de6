// Runs the mail service's installer (GalraNexServiceInstaller) as installutil would, with INSTALLDIR in its Context:
// Mono's installutil takes no /INSTALLDIR= and never sets Installer.Context. See README, "First install".
var installer = new Galranex.Service.Mail.GalraNexServiceInstaller();
installer.Context = new System.Configuration.Install.InstallContext();
installer.Context.Parameters["INSTALLDIR"] = Environment.GetEnvironmentVariable("INSTALLDIR");
var state = new System.Collections.Hashtable();
var flags = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic;
typeof(System.Configuration.Install.Installer).GetMethod("OnBeforeInstall", flags).Invoke(installer, new object[] { state });
installer.Install(state);
typeof(System.Configuration.Install.Installer).GetMethod("OnAfterInstall", flags).Invoke(installer, new object[] { state });
installer.Commit(state);
