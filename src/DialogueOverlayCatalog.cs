/*
 * Maps overlay keys to a prefab and a default channel, and serves lookups from a dictionary built
 * out of the serialized array. Keys match case-sensitively. Entries with a blank key or no prefab
 * are skipped, and a later entry with a duplicate key replaces an earlier one.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(
    fileName = "DialogueOverlayCatalog",
    menuName = "Evvalix/Dialogue/Overlay Catalog"
)]
public class DialogueOverlayCatalog : ScriptableObject
{
    [Serializable]
    private struct OverlayEntry
    {
        public string key;
        public DialogueOverlayPlayable prefab;
        public string defaultChannel;
    }

    [SerializeField]
    private OverlayEntry[] overlays = Array.Empty<OverlayEntry>();

    /// <summary>
    /// The dictionary is not serialized and starts empty. TryGetOverlay fills it on first use, and
    /// OnValidate rebuilds it after editor edits.
    /// </summary>
    private readonly Dictionary<string, OverlayEntry> overlayLookup = new Dictionary<string, OverlayEntry>(StringComparer.Ordinal);

    private void OnValidate()
    {
        RebuildLookup();
    }

    public bool TryGetOverlay(string key, out DialogueOverlayPlayable prefab, out string defaultChannel)
    {
        if (overlayLookup.Count == 0)
        {
            RebuildLookup();
        }

        if (overlayLookup.TryGetValue(key, out OverlayEntry entry))
        {
            prefab = entry.prefab;
            defaultChannel = entry.defaultChannel;
            return true;
        }

        // On a miss the prefab is null and the channel is an empty string.
        prefab = null;
        defaultChannel = string.Empty;
        return false;
    }

    private void RebuildLookup()
    {
        overlayLookup.Clear();

        foreach (OverlayEntry entry in overlays)
        {
            if (string.IsNullOrWhiteSpace(entry.key) || entry.prefab == null)
            {
                continue;
            }

            overlayLookup[entry.key] = entry;
        }
    }
}
