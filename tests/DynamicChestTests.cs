using DG.Tweening;
using NORDEVEX;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class DynamicChestTests : EngineTest
    {
        private static readonly int SizeX = Shader.PropertyToID("_SizeX");
        private static readonly int SizeY = Shader.PropertyToID("_SizeY");

        [Fact]
        public void EnclosingAreaTweensTheShaderShiftsAndMovesTheChestOntoTheCenter()
        {
            // All three parts start on this one shader-less material. The last asserts show the
            // controller writes to copies, leaving this one at zero.
            var shared = new Material((Shader)null);
            DynamicChestController chest = null;
            MeshRenderer board = null, body = null, lid = null;
            EngineLoop.Load(() =>
            {
                chest = new GameObject("Chest").AddComponent<DynamicChestController>();
                board = Part("Board", chest.transform, shared);
                // The board mesh is 2 by 2 in x and z. The added size is measured against this.
                board.gameObject.AddComponent<MeshFilter>().sharedMesh = new Mesh { bounds = new Bounds(Vector3.zero, new Vector3(2f, 0.1f, 2f)) };
                body = Part("Body", chest.transform, shared);
                lid = Part("Lid", chest.transform, shared);
                Set(chest, "boardLayerTransform", board.transform);
                Set(chest, "chestTransform", body.transform);
                Set(chest, "lidTransform", lid.transform);
                // With a 0.5 s linear tween, values partway through are proportional to the time
                // elapsed.
                Set(chest, "scaleDuration", 0.5f);
                Set(chest, "scaleEase", Ease.Linear);
            });

            // A 4 x 3 area on a 2 x 2 board: half the added size times 100, so 100 across and 50 deep.
            chest.SetEnclosingArea(new Vector3(5f, 0f, 5f), new Vector3(4f, 0f, 3f));
            // 15 steps of 0.02 s are 0.3 s, 60% of the tween: 100 becomes 60 and 50 becomes 30.
            Step(15, 0.02f);

            Assert.Equal(60f, board.sharedMaterial.GetFloat(SizeX), 3);
            Assert.Equal(30f, body.sharedMaterial.GetFloat(SizeY), 3);

            // Another 0.3 s runs past the tween's end, so the values are final.
            Step(15, 0.02f);

            foreach (var renderer in new[] { board, body, lid })
            {
                Assert.Equal(100f, renderer.sharedMaterial.GetFloat(SizeX));
                Assert.Equal(50f, renderer.sharedMaterial.GetFloat(SizeY));
            }
            // Body and lid end on the same copy; the board's is checked only by value.
            Assert.Same(body.sharedMaterial, lid.sharedMaterial);
            Assert.Equal(0f, shared.GetFloat(SizeX));
            // The enclosed area's centre (x 0, z -0.5 before the move) lands on (5, 5).
            Assert.Equal(new Vector3(5f, 0f, 5.5f), chest.transform.position);
        }

        private static MeshRenderer Part(string name, Transform parent, Material material)
        {
            var part = new GameObject(name).AddComponent<MeshRenderer>();
            part.transform.SetParent(parent, false);
            part.sharedMaterial = material;
            return part;
        }
    }
}
