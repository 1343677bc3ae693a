/*
 * Boots the game and hand-builds a credits screen whose role headings, member names and spacers
 * are laid out into a scrolling list when the panel opens. LoadCredits registers English and
 * French terms and a click sound, fills a CreditsManifest with two roles, and wires UICredits and
 * its prefabs by name inside EngineLoop.Load. Each test then opens the panel and steps 30 frames
 * before reading anything. Lines flattens the list into strings, so whole layouts, including those
 * after a language change, can be compared in one assertion.
 */
using System.Collections.Generic;
using I2.Loc;
using NORDEVEX;
using NORDEVEX.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class CreditsTests : EngineTest
    {
        /// <summary>
        /// The screen under test, created in LoadCredits and null until it runs.
        /// </summary>
        private UICredits _credits;
        private GameObject _panel;
        /// <summary>
        /// The ScrollRect's content and the container the credits fill; Lines reads its children in
        /// order.
        /// </summary>
        private RectTransform _list;
        /// <summary>
        /// Registered as the UIButtonClickSFX sound, so the tests can check that opening plays this
        /// exact clip.
        /// </summary>
        private AudioClip _click;

        /// <summary>
        /// The booted game with a credits screen in its menu: two roles (programmers; translators, one of them a
        /// localisation term), English and French terms for the roles and the team.
        /// </summary>
        private void LoadCredits()
        {
            AudioTests.BootGame();
            var terms = new LanguageSourceData();
            terms.languages.AddRange(new[] { "English", "French" });
            terms.terms.Add(new TermData { Term = "UI_Credits_Programming", Languages = new[] { "Programming", "Programmation" } });
            terms.terms.Add(new TermData { Term = "UI_Credits_Translation", Languages = new[] { "Translation", "Traduction" } });
            terms.terms.Add(new TermData { Term = "Credits_Team", Languages = new[] { "Localization team", "Équipe de localisation" } });
            LocalizationManager.AddSource(terms);
            // English is set before opening so the first layout is in English; the second test
            // switches language later.
            LocalizationManager.CurrentLanguage = "English";
            _click = new AudioClip { name = "Click" };
            // Added to the SoundManager's collection under the same ID the screen receives as
            // _soundIDButtonClick below.
            SoundManager.Instance.soundCollection.sounds.Add(new GameSoundElement { soundID = GameSoundID.UIButtonClickSFX, soundClip = _click });

            // Programming lists plain names. Translation mixes a term name, a plain name and a
            // translator with a language, which covers the three ways a member line is made.
            var manifest = ScriptableObject.CreateInstance<CreditsManifest>();
            manifest.list = new List<DetailsTypeCredits>
            {
                new DetailsTypeCredits { typeCredits = TypeCredits.Programming, nameMembers = new List<string> { "Ann", "Bob" } },
                new DetailsTypeCredits
                {
                    typeCredits = TypeCredits.Translation,
                    listTranslation = new List<CreditsTranslationMember>
                    {
                        new CreditsTranslationMember { nameMember = "Credits_Team", translationType = TranslationType.Localization },
                        new CreditsTranslationMember { nameMember = "Lingo Studio", translationType = TranslationType.Localization },
                        new CreditsTranslationMember { nameMember = "Yuki", language = Language.Japanese, translationType = TranslationType.Translation }
                    }
                }
            };
            // Headings are localized, so role titles follow the current language.
            var heading = Text("Heading", true);
            // Member-block prefab: names go under its root child, plain names from
            // nameMemberPrefab and term names from the localized nameMemberI2Prefab.
            var members = EngineLoop.Prefab("Members").AddComponent<UICreditsMembers>();
            var root = new GameObject("Root").AddComponent<RectTransform>();
            root.SetParent(members.transform);
            Set(members, "root", root);
            Set(members, "nameMemberPrefab", Text("Name", false));
            Set(members, "nameMemberI2Prefab", Text("Name I2", true));

            EngineLoop.Load(() =>
            {
                var screen = new GameObject("Credits");
                _panel = new GameObject("Credits Panel");
                _panel.transform.SetParent(screen.transform);
                _list = new GameObject("Members").AddComponent<RectTransform>();
                _list.SetParent(_panel.transform);
                // A background child that ignores layout, placed before the panel opens. Lines
                // reports it as bg, and the tests expect it kept first.
                var background = new GameObject("Background").AddComponent<LayoutElement>();
                background.ignoreLayout = true;
                background.transform.SetParent(_list);
                var scrollbar = new GameObject("Scrollbar").AddComponent<Scrollbar>();
                var scroll = _panel.AddComponent<ScrollRect>();
                // The ScrollRect's private fields are filled directly, with the members list as
                // its content.
                Set(scroll, "m_Content", _list);
                Set(scroll, "m_VerticalScrollbar", scrollbar);
                _credits = screen.AddComponent<UICredits>();
                Set(_credits, "_creditPanel", _panel);
                Set(_credits, "_canvasGroup", screen.AddComponent<CanvasGroup>());
                Set(_credits, "_soundIDButtonClick", GameSoundID.UIButtonClickSFX);
                Set(_credits, "_containerMemberCredits", _list);
                // heightSpace 40 is the spacer height: each role ends with a LayoutElement of
                // minHeight 40, which Lines reads as --40.
                Set(_credits, "heightSpace", 40f);
                Set(_credits, "_canvasGroupMemberCredits", _list.gameObject.AddComponent<CanvasGroup>());
                Set(_credits, "_manifest", manifest);
                Set(_credits, "nameTypeCreditsPrefab", heading);
                Set(_credits, "creditsMembersPrefab", members);
                Set(_credits, "durationAnimation", 10f);
                Set(_credits, "durationFadeAnimation", 0.5f);
                Set(_credits, "timeDelayAnimation", 1f);
                Set(_credits, "_scrollRect", scroll);
            });
        }

        /// <summary>
        /// Makes a text prefab; with localized set, it also gets a Localize component so its text
        /// can come from a term name.
        /// </summary>
        private static TextMeshProUGUI Text(string name, bool localized)
        {
            var text = EngineLoop.Prefab(name).AddComponent<TextMeshProUGUI>();
            if (localized)
            {
                text.gameObject.AddComponent<Localize>();
            }
            return text;
        }

        /// <summary>The credits list as read from the top: each heading and name, "--" for a spacer, "bg" for the kept background.</summary>
        private List<string> Lines()
        {
            var lines = new List<string>();
            foreach (Transform child in _list)
            {
                if (child.GetComponent<UICreditsMembers>())
                {
                    // includeInactive is true, so names inside a block are read even if hidden.
                    foreach (var name in child.GetComponentsInChildren<TextMeshProUGUI>(true))
                    {
                        lines.Add(name.text);
                    }
                }
                else if (child.GetComponent<TextMeshProUGUI>())
                {
                    lines.Add(child.GetComponent<TextMeshProUGUI>().text);
                }
                else
                {
                    var spacer = child.GetComponent<LayoutElement>();
                    // Any other child is treated as a LayoutElement: ignoreLayout marks the
                    // background, and otherwise the spacer's minHeight is printed.
                    lines.Add(spacer.ignoreLayout ? "bg" : "--" + spacer.minHeight);
                }
            }
            return lines;
        }

        [Fact]
        public void OpeningTheCreditsShowsEachRoleWithItsMembersOnceAndPlaysTheClick()
        {
            LoadCredits();
            Step();
            // The panel starts hidden until OpenCreditPanel is called.
            Assert.False(_panel.activeSelf);

            // Null is passed as the argument; the 30 frames that follow let the panel open and the
            // list fill.
            _credits.OpenCreditPanel(null);
            Step(30);

            Assert.True(_panel.activeSelf);
            // Each role appears once: its heading, its members, then a 40 spacer. The term name
            // Credits_Team shows as its English text, and a translator with a language gets that
            // language in parentheses.
            Assert.Equal(new[]
            {
                "bg",
                "Programming", "Ann", "Bob", "--40",
                "Translation", "Localization team", "Lingo Studio", "Yuki (Japanese)", "--40"
            }, Lines());
            // LastOneShot is the clip last played through the SoundManager's AudioSource.
            Assert.Same(_click, SoundManager.Instance.GetComponent<AudioSource>().LastOneShot);
        }

        [Fact]
        public void RoleHeadingsAndTermNamesFollowTheLanguageWhileNamesStayAsWritten()
        {
            LoadCredits();
            _credits.OpenCreditPanel(null);
            Step(30);

            // No Step follows the switch, so the localized texts are expected to update right
            // away.
            LocalizationManager.CurrentLanguage = "French";

            // Headings and the term-named member turn French, while plain names and the language
            // suffix stay as written.
            Assert.Equal(new[]
            {
                "bg",
                "Programmation", "Ann", "Bob", "--40",
                "Traduction", "Équipe de localisation", "Lingo Studio", "Yuki (Japanese)", "--40"
            }, Lines());
        }

        [Fact]
        public void OpeningTheSettingsClosesTheCredits()
        {
            LoadCredits();
            _credits.OpenCreditPanel(null);
            Step(30);

            // Opening settings through the game manager hides the credits panel within 30 frames.
            TAGameManager.Instance.ShowUISettings();
            Step(30);

            Assert.False(_panel.activeSelf);
        }
    }
}
