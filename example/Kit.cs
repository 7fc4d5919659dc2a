// Composition helpers for the example's scenes: what the Unity editor does when a scene or prefab
// is authored (objects, components, serialized fields, UI pieces, placeholder art).
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public static class Kit
{
    public static GameObject Obj(string name, Transform parent = null, params Type[] components)
    {
        var go = new GameObject(name, components);
        if (parent != null)
            go.transform.SetParent(parent, false);
        return go;
    }

    public static GameObject Ui(string name, Transform parent, params Type[] components)
    {
        var go = new GameObject(name, typeof(RectTransform));
        if (parent != null)
            go.transform.SetParent(parent, false);
        foreach (Type type in components)
            go.AddComponent(type);
        return go;
    }

    /// <summary>Adds a component and sets its serialized fields from name, value pairs.</summary>
    public static T Add<T>(GameObject go, params object[] fields) where T : Component
    {
        T component = go.AddComponent<T>();
        Set(component, fields);
        return component;
    }

    public static void Set(object target, params object[] fields)
    {
        for (int i = 0; i < fields.Length; i += 2)
            Engine.Set(target, (string)fields[i], fields[i + 1]);
    }

    public static TextMeshProUGUI Text(string name, Transform parent, string text = "")
    {
        var label = Ui(name, parent).AddComponent<TextMeshProUGUI>();
        label.text = text;
        return label;
    }

    public static Image Image(string name, Transform parent, Sprite sprite = null)
    {
        var image = Ui(name, parent).AddComponent<Image>();
        image.sprite = sprite;
        return image;
    }

    /// <summary>A button with an Image as its target graphic and a text label child; onClick as wired in the inspector.</summary>
    public static Button Button(string name, Transform parent, string label, UnityAction onClick = null)
    {
        GameObject go = Ui(name, parent);
        var image = go.AddComponent<Image>();
        var button = go.AddComponent<Button>();
        button.targetGraphic = image;
        if (label != null)
            Text(name + " Label", go.transform, label);
        if (onClick != null)
            button.onClick.AddListener(onClick);
        return button;
    }

    /// <summary>Placeholder art: a blank sprite of that name.</summary>
    public static Sprite Sprite(string name) => new Sprite(name);

    public static T Asset<T>(string name, params object[] fields) where T : ScriptableObject
    {
        T asset = ScriptableObject.CreateInstance<T>();
        asset.name = name;
        Set(asset, fields);
        return asset;
    }
}
