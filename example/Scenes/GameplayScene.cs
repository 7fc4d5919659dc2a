using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>The gameplay scene: its controller (fade-in), the camera and the player, moved by the Move input and facing the pointer.</summary>
public static class GameplayScene
{
    public static void Build()
    {
        Kit.Obj("GameplaySceneController").AddComponent<GameplaySceneController>();
        Kit.Obj("Main Camera", null, typeof(Camera));

        GameObject player = Kit.Obj("Player", null, typeof(Rigidbody2D), typeof(PlayerInput));
        Kit.Add<PlayerMover>(player, "_speed", 300f);
        player.AddComponent<PlayerRotation>();
    }
}
