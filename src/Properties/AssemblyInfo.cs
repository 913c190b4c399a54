// log4net reads its configuration from the program's .exe.config.
[assembly: log4net.Config.XmlConfigurator]
