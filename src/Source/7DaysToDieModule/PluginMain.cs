namespace SevenDaysModule
{
    /// <summary>
    /// The class the host creates: the module's settings, its application and its web methods.
    /// </summary>
    public class PluginMain
    {
        public SevenDaysConfig Config;
        public SevenDaysApp App;
        public WebMethods WebMethods;

        public PluginMain(SevenDaysConfig config)
        {
            Config = config;
            // WebMethods is built on this same App, so web calls act on the server it runs.
            App = new SevenDaysApp(config);
            WebMethods = new WebMethods(App);
        }
    }
}
