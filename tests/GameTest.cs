using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts on a fresh engine with the host's scene 0, joined as the program joins it.
/// </summary>
public abstract class GameTest
{
    protected GameTest()
    {
        Engine.Reset();
        Program.Start();
    }

    protected static T Find<T>(string name) where T : Component =>
        Engine.Objects.Where(go => go.name == name).Select(go => go.GetComponent<T>()).First(c => c != null);

    protected static void Wait(float seconds) => Engine.Run(seconds);

    protected static void StopEnemyAI() => Find<EnemyAI>("EnemyAI").enabled = false;

    protected static T Spawn<T>(GameObject prefab, float x, float z) where T : Component =>
        Object.Instantiate(prefab, new Vector3(x, 0f, z), Quaternion.identity).GetComponent<T>();

    /// <summary>Plays a host input command at the screen point of a world position.</summary>
    protected static void Mouse(string command, Vector3 world)
    {
        Vector3 p = Camera.main.WorldToScreenPoint(world);
        Program.Command($"{command} {p.x.ToString(System.Globalization.CultureInfo.InvariantCulture)} {p.y.ToString(System.Globalization.CultureInfo.InvariantCulture)}");
    }
}
