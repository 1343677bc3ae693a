/*
 * Drives four inventory UI components through their public members and checks what they show: a
 * connector flag's fill and turn as links are given, a highlight frame's sprite and rotation from
 * its counts, a slot background's sprite for each state, and an expansion button's click callback.
 * Each test builds its objects inside EngineLoop.Load and wires their private fields by name with
 * Set. It then asserts on the resulting Image, RectTransform or callback values.
 */
using NORDEVEX;
using NORDEVEX.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class InventoryUITests : EngineTest
    {
        [Fact]
        public void ConnectorFlagFillsHalfForTheFirstLinkThenFullAndEmptiesWithoutLinks()
        {
            // The frame prefab needs a RectTransform and an Image because the flag made from it is
            // read back through both components below.
            var framePrefab = EngineLoop.Prefab("Frame");
            framePrefab.AddComponent<RectTransform>();
            framePrefab.AddComponent<Image>();
            InventoryCellLink link = null;
            UIGridSlotBackground slot = null;
            EngineLoop.Load(() =>
            {
                link = new GameObject("Link").AddComponent<InventoryCellLink>();
                Set(link, "frameObject", framePrefab);
                Set(link, "connectorFlagColor", new Color32(200, 100, 50, 255));
                slot = new GameObject("Slot", typeof(RectTransform)).AddComponent<UIGridSlotBackground>();
            });

            // After passing 60, the flag is expected to come out 64 wide, start with an empty
            // fill, and use the colour set above.
            link.SetObjectInGridSlot(60f);
            // The flag is created under the given slot, so its parent must be the slot's
            // transform.
            var flag = link.CreateConnectorFlag(slot);
            var image = flag.GetComponent<Image>();

            Assert.Same(slot.transform, flag.transform.parent);
            Assert.Equal(64f, flag.GetComponent<RectTransform>().sizeDelta.x, 3);
            Assert.Equal(Image.Type.Filled, image.type);
            Assert.Equal(Image.FillMethod.Radial90, image.fillMethod);
            Assert.Equal((int)Image.Origin90.BottomRight, image.fillOrigin);
            Assert.Equal(0f, image.fillAmount);
            Assert.Equal((Color)new Color32(200, 100, 50, 255), image.color);

            // One link pointing up fills half of the quarter-circle fill and turns the flag to 270
            // degrees.
            link.UpdateConnectorState(flag, Vector2Int.up);
            Assert.Equal(0.5f, image.fillAmount);
            Assert.Equal(270f, flag.transform.localEulerAngles.z, 2);

            // With the link to the right, the fill is full and the turn is back at 0 degrees.
            link.UpdateConnectorState(flag, Vector2Int.right);
            Assert.Equal(1f, image.fillAmount);
            Assert.Equal(0f, flag.transform.localEulerAngles.z, 2);

            // A call with no link empties the fill again.
            link.UpdateConnectorState(flag);
            Assert.Equal(0f, image.fillAmount);
        }

        [Fact]
        public void HighlightFrameChoosesTheSpriteAndTurnsByQuarters()
        {
            // Ten separate sprites make indices 0 to 9 valid and let Assert.Same tell exactly
            // which one the frame picked.
            var sprites = new Sprite[10];
            for (int i = 0; i < sprites.Length; i++)
            {
                sprites[i] = Sprite.Create(null, new Rect(0f, 0f, 16f, 16f), Vector2.zero);
            }
            InventoryHighlight frame = null;
            EngineLoop.Load(() =>
            {
                var go = new GameObject("Frame", typeof(RectTransform), typeof(Image));
                frame = go.AddComponent<InventoryHighlight>();
                Set(frame, "highlightSprite", sprites);
            });

            // Two neighbours with the first diagonal filled: sprite 5, turned (1 + 2) * -90 degrees.
            frame.ChangeFrame(2, 1, false, true, false);

            Assert.Same(sprites[5], frame.GetComponent<Image>().sprite);
            // localEulerAngles reports angles between 0 and 360, so a turn of -270 degrees reads
            // back as 90.
            Assert.Equal(90f, frame.transform.localEulerAngles.z, 2);
            // The same call is also expected to rename the object.
            Assert.Equal("Highlight Frame", frame.name);

            // Zero of the first count and three of the second picks the last sprite, index 9.
            frame.ChangeFrame(0, 3, false, false, false);
            Assert.Same(sprites[9], frame.GetComponent<Image>().sprite);
        }

        [Fact]
        public void SlotBackgroundShowsTheSpriteOfItsState()
        {
            var free = Sprite.Create(null, new Rect(0f, 0f, 8f, 8f), Vector2.zero);
            var used = Sprite.Create(null, new Rect(0f, 0f, 8f, 8f), Vector2.zero);
            var locked = Sprite.Create(null, new Rect(0f, 0f, 8f, 8f), Vector2.zero);
            UIGridSlotBackground slot = null;
            Image background = null;
            EngineLoop.Load(() =>
            {
                var go = new GameObject("Slot", typeof(RectTransform));
                background = go.AddComponent<Image>();
                slot = go.AddComponent<UIGridSlotBackground>();
                Set(slot, "backgroundImage", background);
                Set(slot, "spriteFree", free);
                Set(slot, "spriteUsed", used);
                Set(slot, "spriteLocked", locked);
            });

            // The states are set in an order that changes the sprite every time, ending on Free so
            // a return to the free sprite is checked too.
            slot.State = SlotState.Used;
            Assert.Same(used, background.sprite);

            slot.State = SlotState.Locked;
            Assert.Same(locked, background.sprite);

            slot.State = SlotState.Free;
            Assert.Same(free, background.sprite);
        }

        [Fact]
        public void ExpansionButtonReportsItsPositionWhenClicked()
        {
            UIInventoryExpansionButton expansion = null;
            EngineLoop.Load(() =>
            {
                var go = new GameObject("Expand", typeof(RectTransform));
                expansion = go.AddComponent<UIInventoryExpansionButton>();
                // btnClick is given the Button found on the same object, and that same Button is
                // clicked below.
                Set(expansion, "btnClick", go.GetComponent<Button>());
            });
            // One frame passes after loading before the callback and position are assigned.
            Step();

            Vector2Int? clicked = null;
            // The callback and position are assigned after loading, and invoking onClick is
            // expected to pass the position set at that point.
            expansion.OnClick = position => clicked = position;
            expansion.ExpansionPosition = new Vector2Int(2, 3);
            expansion.GetComponent<Button>().onClick.Invoke();

            Assert.Equal(new Vector2Int(2, 3), clicked);
        }
    }
}
