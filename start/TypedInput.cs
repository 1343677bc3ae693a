using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using NORDEVEX;
using Rewired;
using TMPro;
using UnityEngine;

namespace GameStart
{
    /// <summary>
    /// The device's part of a launch: typed commands, one a line, fed to the game between frames
    /// through the input stand-in, and the screen printed on demand.
    /// press ACTION [FRAMES], hold AXIS VALUE FRAMES, wait FRAMES, use joystick|keyboard, click NAME, screen;
    /// a line starting with # is a comment. A name may hold spaces, plain or escaped ("Left\ Vertical").
    /// </summary>
    public class TypedInput
    {
        public const float FrameTime = 1f / 60f;

        private readonly TextWriter _output;
        private readonly TextWriter _error;
        private readonly int _maxFrames;

        public TypedInput(TextWriter output, TextWriter error, int maxFrames = -1)
        {
            _output = output;
            _error = error;
            _maxFrames = maxFrames;
        }

        /// <summary>The frames run so far.</summary>
        public int Frames { get; private set; }

        /// <summary>True once the game has quit or the frame count is reached.</summary>
        public bool Stopped => EngineLoop.QuitRequested || (_maxFrames >= 0 && Frames >= _maxFrames);

        private static Player Player => ReInput.players.GetPlayer(0);

        /// <summary>Runs each line of input in order, until it ends or the game stops.</summary>
        public void Run(TextReader input)
        {
            int number = 0;
            string line;
            while (!Stopped && (line = input.ReadLine()) != null)
            {
                number++;
                if (!Execute(line))
                {
                    _error.WriteLine($"line {number}: can't read '{line}'");
                }
            }
        }

        /// <summary>Runs one command; false if the line can't be read.</summary>
        public bool Execute(string line)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#"))
            {
                return true;
            }
            int space = line.IndexOf(' ');
            string verb = space < 0 ? line : line.Substring(0, space);
            var words = space < 0 ? Array.Empty<string>() : Words(line.Substring(space + 1));
            switch (verb)
            {
                case "press":
                    if (words.Length == 0)
                    {
                        return false;
                    }
                    // The button goes down in the next frame; FRAMES frames run from it.
                    bool counted = words.Length > 1 && TryFrames(words[^1], out _);
                    Player.PressButton(Name(words, counted ? 1 : 0));
                    Step(counted ? int.Parse(words[^1], CultureInfo.InvariantCulture) : 1);
                    return true;
                case "hold":
                    if (words.Length < 3 || !float.TryParse(words[^2], NumberStyles.Float, CultureInfo.InvariantCulture, out float value)
                        || !TryFrames(words[^1], out int frames))
                    {
                        return false;
                    }
                    string axis = Name(words, 2);
                    for (int i = 0; i < frames && !Stopped; i++)
                    {
                        Player.SetAxis(axis, value);
                        Step(1);
                    }
                    return true;
                case "wait":
                    if (words.Length != 1 || !TryFrames(words[0], out int wait))
                    {
                        return false;
                    }
                    Step(wait);
                    return true;
                case "use":
                    if (words.Length != 1 || (words[0] != "joystick" && words[0] != "keyboard"))
                    {
                        return false;
                    }
                    Player.controllers.UseController(words[0] == "joystick" ? ControllerType.Joystick : ControllerType.Keyboard);
                    return true;
                case "click":
                    return words.Length > 0 && Click(Name(words, 0));
                case "screen":
                    if (words.Length != 0)
                    {
                        return false;
                    }
                    _output.Write(Screen());
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// The mouse's left click on the active object of that name, as the event system hands it on:
        /// its pointer-click handlers are called. False when no active object has the name.
        /// </summary>
        private bool Click(string name)
        {
            var target = UnityEngine.Object.FindObjectsOfType<Transform>().FirstOrDefault(t => t.name == name);
            if (target == null)
            {
                return false;
            }
            var data = new UnityEngine.EventSystems.PointerEventData { button = UnityEngine.EventSystems.PointerEventData.InputButton.Left };
            foreach (var handler in target.GetComponents<UnityEngine.EventSystems.IPointerClickHandler>())
            {
                if (!(handler is Behaviour behaviour) || behaviour.isActiveAndEnabled)
                {
                    handler.OnPointerClick(data);
                }
            }
            return true;
        }

        /// <summary>
        /// What the screen shows: each text shown on an active canvas, one a line after its
        /// object's name, then the hero's position and health when a hero is loaded.
        /// </summary>
        public static string Screen()
        {
            var screen = new StringBuilder();
            foreach (var text in UnityEngine.Object.FindObjectsOfType<TMP_Text>())
            {
                if (text.enabled && text.text.Trim().Length > 0 && Shown(text.transform))
                {
                    screen.AppendLine($"{text.name}: {text.text.Replace("\r", "").Replace("\n", " / ").Trim()}");
                }
            }
            var hero = UnityEngine.Object.FindObjectOfType<Hero>();
            if (hero != null && CharacterManager.Instance != null)
            {
                var position = hero.transform.position;
                screen.AppendLine(string.Format(CultureInfo.InvariantCulture, "hero: position ({0:0.##}, {1:0.##}, {2:0.##}) health {3:0.#}/{4:0.#}",
                    position.x, position.y, position.z, CharacterManager.Instance.Health, CharacterManager.Instance.MaxHealth));
            }
            return screen.ToString();
        }

        /// <summary>True when an enabled canvas holds the object and no canvas group on the way hides it.</summary>
        private static bool Shown(Transform transform)
        {
            for (var t = transform; t != null; t = t.parent)
            {
                var group = t.GetComponent<CanvasGroup>();
                if (group != null && group.enabled && group.alpha <= 0f)
                {
                    return false;
                }
                var canvas = t.GetComponent<Canvas>();
                if (canvas != null && canvas.enabled)
                {
                    return true;
                }
            }
            return false;
        }

        private void Step(int frames)
        {
            for (int i = 0; i < frames && !Stopped; i++)
            {
                EngineLoop.Step(FrameTime);
                Frames++;
            }
        }

        private static bool TryFrames(string word, out int frames) => int.TryParse(word, NumberStyles.None, CultureInfo.InvariantCulture, out frames);

        /// <summary>The words but the last <paramref name="skipLast"/>, joined by spaces: a name.</summary>
        private static string Name(string[] words, int skipLast) => string.Join(" ", words.Take(words.Length - skipLast));

        /// <summary>The words of a line; a backslash keeps the space after it in the word.</summary>
        private static string[] Words(string text) =>
            text.Replace("\\ ", "\u0001").Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(w => w.Replace('\u0001', ' ')).ToArray();
    }
}
