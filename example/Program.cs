// The host's part: loads the plug-in onto a manager object as BepInEx does (its Awake loads the
// bundle and patches the game), then lets the game's RunManager wake.
using UnityEngine;

new GameObject("BepInEx_Manager").AddComponent<PhysicalLobby.PhysicalLobby>();
var runManager = new GameObject("Run Manager").AddComponent<RunManager>();
var startRooms = runManager.levelLobbyMenu?.StartRooms.Select(room => room.resourcePath) ?? [];
Console.WriteLine("lobby menu start rooms: " + string.Join(", ", startRooms));
