/*
 * Tests the command registry that scene providers and inline providers register through.
 * EchoCommands is a scene provider whose <<echo word>> logs the word. Provider wraps a delegate,
 * so each test writes its registration inline and hands it to Registry.RegisterProvider. The tests
 * cover commands that come and go with their provider, the names the registry refuses, and
 * rollback when a provider throws.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>A scene's command provider: <<echo word>> logs the word.</summary>
public class EchoCommands : YarnCommandProviderBehaviour
{
    public override void RegisterCommands(IYarnCommandRegistrar registrar) =>
        registrar.TryRegisterCommand("echo", new Action<string>(word => Debug.Log("echo " + word)));
}

public class YarnCommandTests : DialogueTest
{
    private sealed class Provider : IYarnCommandProvider
    {
        private readonly Action<IYarnCommandRegistrar> register;

        public Provider(Action<IYarnCommandRegistrar> register) { this.register = register; }

        public void RegisterCommands(IYarnCommandRegistrar registrar) => register(registrar);
    }

    private static readonly Action Nothing = () => { };

    [Fact]
    public void SceneProviderCommandsComeAndGoWithItsScene()
    {
        Boot("title: Echo\n---\n<<echo hi>>\n===");
        EchoCommands provider = null;
        Engine.Compose("Scene", () => provider = new GameObject("Provider").AddComponent<EchoCommands>());
        Runner.StartDialogue("Echo");
        Engine.Step();
        Assert.Contains("echo hi", Log.ToString());

        provider.enabled = false;
        // Once its provider is disabled, the echo name is free for another provider to take.
        Assert.True(Registry.RegisterProvider(new Provider(r => Assert.True(r.TryRegisterCommand("echo", Nothing)))));
    }

    [Fact]
    public void RegistryRefusesEmptySpacedAndTakenNamesAndCallsOutsideRegistration()
    {
        Boot("title: Start\n---\n===");
        Runner.AddCommandHandler("native", Nothing);
        var results = new List<bool>();
        Assert.True(Registry.RegisterProvider(new Provider(r =>
        {
            foreach (string name in new[] { "", " ", "two words", "auto", "native", "fine" })
                results.Add(r.TryRegisterCommand(name, Nothing));
        })));

        // The names are refused in turn: empty, whitespace, one with a space, auto (taken by
        // BasicDialogueTags) and native (already on the runner). Only fine is accepted.
        Assert.Equal(new[] { false, false, false, false, false, true }, results);
        Assert.Contains("имя уже занято провайдером BasicDialogueTags", Log.ToString());
        Assert.Contains("такое имя уже существует в DialogueRunner", Log.ToString());
        // Registering directly, outside a provider's RegisterCommands call, is refused.
        Assert.False(Registry.TryRegisterCommand("late", Nothing));
    }

    [Fact]
    public void AProviderThatThrowsIsRolledBack()
    {
        Boot("title: Start\n---\n===");
        Assert.False(Registry.RegisterProvider(new Provider(r =>
        {
            r.TryRegisterCommand("first", Nothing);
            throw new InvalidOperationException("broken");
        })));

        Assert.Contains("broken", Log.ToString());
        // The throw undid the registration of first, so a later provider can take that name.
        Assert.True(Registry.RegisterProvider(new Provider(r => Assert.True(r.TryRegisterCommand("first", Nothing)))));
    }
}
