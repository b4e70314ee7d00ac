/*
 * Declares two enums naming the app's menu entries and its page indexes, with no behaviour.
 */
namespace iep_app
{
    public enum Menu
    {
        ZoneMenu,
        PreviewMenu,
        SettingMenu,
        HelpMenu,
        AboutMenu,
        CloseMenu

    }

    public enum PageIndex
    {
        Zone,
        Main,
        Scene,
        Setting,
        Advance,
        About,
        HelpSearch
    }
}
