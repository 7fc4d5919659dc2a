// Stand-in for Yarn Spinner for Unity, written for this project's headless build.
// What the runner hands to presenters, the presenter base class, and the stock line presenter
// and line advancer.
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using Yarn.Markup;

namespace Yarn.Unity
{
    public class LocalizedLine
    {
        /// <summary>The line as shown: "Speaker: text" (markers applied), or just the text.</summary>
        public string Text { get; set; }
        /// <summary>The line's #tags, without '#'.</summary>
        public string[] Metadata { get; set; }
    }

    /// <summary>Shared by the presenters of one line; the runner flips it when the line is advanced.</summary>
    internal sealed class LineState
    {
        public bool NextLineRequested;
    }

    public struct LineCancellationToken
    {
        private readonly LineState state;

        internal LineCancellationToken(LineState state) { this.state = state; }

        /// <summary>True once the player (advancer or continue button) asked for the next line.</summary>
        public bool IsNextLineRequested => state != null && state.NextLineRequested;
    }

    public abstract class DialoguePresenterBase : MonoBehaviour
    {
        public virtual YarnTask OnDialogueStartedAsync() => YarnTask.CompletedTask;

        /// <summary>The runner moves on once every presenter's task for the line has completed.</summary>
        public virtual YarnTask RunLineAsync(LocalizedLine line, LineCancellationToken token) => YarnTask.CompletedTask;

        public virtual YarnTask OnDialogueCompleteAsync() => YarnTask.CompletedTask;
    }

    /// <summary>
    /// Shows each line on its text; the line ends autoAdvanceDelay seconds (game time) after it
    /// is shown when autoAdvance is on, or when the line is advanced. Both are read every frame,
    /// so a tag or command changing them while the line is up takes effect.
    /// </summary>
    public class LinePresenter : DialoguePresenterBase
    {
        [SerializeField]
        private TextMeshProUGUI lineText = null;

        public bool autoAdvance;
        public float autoAdvanceDelay = 1f;

        public override YarnTask RunLineAsync(LocalizedLine line, LineCancellationToken token)
        {
            if (lineText != null)
            {
                lineText.text = line.Text;
            }

            if (!isActiveAndEnabled)
            {
                return YarnTask.CompletedTask;
            }

            var done = new YarnTask();
            StartCoroutine(WaitForLineEnd(token, Time.time, done));
            return done;
        }

        private IEnumerator WaitForLineEnd(LineCancellationToken token, float shownAt, YarnTask done)
        {
            while (!token.IsNextLineRequested && !(autoAdvance && Time.time - shownAt >= autoAdvanceDelay))
            {
                yield return null;
            }

            done.SetResult();
        }
    }

    /// <summary>While enabled, its key advances the runner's current line.</summary>
    public class LineAdvancer : MonoBehaviour
    {
        [SerializeField]
        private DialogueRunner runner;

        [SerializeField]
        private KeyCode advanceKey = KeyCode.Space;

        private void Update()
        {
            if (!Input.GetKeyDown(advanceKey))
            {
                return;
            }

            if (runner == null)
            {
                runner = DialogueRunner.FindRunner(this);
            }

            if (runner != null)
            {
                runner.RequestNextLine();
            }
        }
    }
}
