/*
 * Constants for the plugin's identity; the name also names the asset bundle file.
 */
namespace PhysicalLobby;

public static class MyPluginInfo
{
    public const string PLUGIN_GUID = "PhysicalLobby";
    public const string PLUGIN_NAME = "Physical Lobby";
    public const string PLUGIN_VERSION = "1.0.1";
}
