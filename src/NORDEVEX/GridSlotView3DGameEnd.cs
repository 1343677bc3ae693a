/*
 * Drives the look of one 3D grid cell on the game-end screen by writing shader values into the
 * inherited MaterialPropertyBlock and pushing it to the mesh renderer. SetState picks a color for
 * each slot state. SetAnimShow starts a DOTween sequence whose tween feeds a 0-to-1 value into the
 * slide, scale or fade properties that a SetupCellShow enables, then clears those effect flags
 * when it completes. Every write goes through the same block, so a value set by one call stays
 * until another call overwrites it.
 */
using NORDEVEX.UI;
using DG.Tweening;
using UnityEngine;

namespace NORDEVEX
{
    public class GridSlotView3DGameEnd : GridSlotView3D
    {
        /// <summary>
        /// Property IDs are looked up once per class, so tween updates write by int instead of by
        /// name. LeftSide through BottomSide map to the _LeftFade to _BottomFade properties.
        /// </summary>
        private static readonly int ColorID = Shader.PropertyToID("_Color");
        private static readonly int TextureID = Shader.PropertyToID("_Texture");

        private static readonly int UseSlide = Shader.PropertyToID("_UseSlide");
        private static readonly int FillRate = Shader.PropertyToID("_FillRate");
        private static readonly int InverseSide = Shader.PropertyToID("_InverseSide");

        private static readonly int UseScale = Shader.PropertyToID("_UseScale");
        private static readonly int Progress = Shader.PropertyToID("_Progress");

        private static readonly int UseFade = Shader.PropertyToID("_UseFade");
        private static readonly int Visibility = Shader.PropertyToID("_Visibility");
        private static readonly int LeftSide = Shader.PropertyToID("_LeftFade");
        private static readonly int RightSide = Shader.PropertyToID("_RightFade");
        private static readonly int TopSide = Shader.PropertyToID("_TopFade");
        private static readonly int BottomSide = Shader.PropertyToID("_BottomFade");

        /// <summary>
        /// Holds the running show animation so that a later SetAnimShow can kill it before starting
        /// another. It is null until the first call.
        /// </summary>
        private Sequence _sequence;
        public override void SetState(SlotState state)
        {
            if (_meshRenderer == null)
            {
                return;
            }
            // Each listed state writes both color and texture before pushing the block. Any other
            // state value leaves the renderer unchanged.
            switch (state)
            {
                case SlotState.Free:
                    _mpb.SetColor(ColorID, colorFree);
                    _mpb.SetTexture(TextureID, textureBackgroundNormal);
                    _meshRenderer.SetPropertyBlock(_mpb);
                    break;
                case SlotState.Locked:
                    _mpb.SetColor(ColorID, colorLocked);
                    _mpb.SetTexture(TextureID, textureBackgroundNormal);
                    _meshRenderer.SetPropertyBlock(_mpb);
                    break;
                case SlotState.Used:
                    _mpb.SetColor(ColorID, colorUsed);
                    _mpb.SetTexture(TextureID, textureBackgroundNormal);
                    _meshRenderer.SetPropertyBlock(_mpb);
                    break;
            }
        }

        public override void ConnectGrid(System.Collections.Generic.List<Vector2Int> gridPositionList)
        {
            if (_meshRenderer == null)
            {
                return;
            }
            base.ConnectGrid(gridPositionList);
        }

        public void SetMaterialKeyWord(SetupCellShow setupCellShow)
        {

        }
        public void SetAnimShow(float duration, SetupCellShow setupCellShow)
        {
            // Kill(false) stops the old tween without running its OnComplete, so its effect flags
            // stay set. FillRate is forced to 1 so an interrupted slide does not leave the cell
            // partly filled.
            if (_sequence != null)
            {
                _sequence.Kill(false);
                _sequence = null;
                _mpb.SetFloat(FillRate, 1f);
                _meshRenderer.SetPropertyBlock(_mpb);
            }
            _sequence = DOTween.Sequence();
            _sequence.Append(ShowUpTween(duration, setupCellShow));
        }
        private Tween ShowUpTween(float duration, SetupCellShow setupCellShow)
        {
            // The getter always returns 0, so each run animates from 0 up to 1 over duration
            // seconds, whatever the shader currently holds.
            return DOTween.To(() => 0f, (value) =>
            {
                if (_meshRenderer != null)
                {
                    if (setupCellShow.useSlide)
                    {
                        _mpb.SetFloat(FillRate, value);
                        _mpb.SetFloat(InverseSide, setupCellShow.inverseSide == true ? 1 : 0);
                        _meshRenderer.SetPropertyBlock(_mpb);
                    }
                    // The scale and fade branches set UseSlide to 0 on every update. When slide is
                    // combined with either of them, the last block pushed in that update has slide
                    // turned off.
                    if (setupCellShow.useScale)
                    {
                        _mpb.SetFloat(UseSlide, 0);
                        _mpb.SetFloat(UseScale, 1);
                        _mpb.SetFloat(Progress, value);
                        _meshRenderer.SetPropertyBlock(_mpb);
                    }
                    if (setupCellShow.useFade)
                    {
                        _mpb.SetFloat(UseSlide, 0);
                        _mpb.SetFloat(UseFade, 1);
                        _mpb.SetFloat(Visibility, value);
                        _mpb.SetFloat(LeftSide, setupCellShow.leftFade == true ? 1 : 0);
                        _mpb.SetFloat(RightSide, setupCellShow.rightFade == true ? 1 : 0);
                        _mpb.SetFloat(TopSide, setupCellShow.topFade == true ? 1 : 0);
                        _mpb.SetFloat(BottomSide, setupCellShow.bottomFade == true ? 1 : 0);
                        _meshRenderer.SetPropertyBlock(_mpb);
                    }
                }
            }, 1f, duration)
            .OnStart(() =>
            {
                // This flag only reaches the renderer at the next SetPropertyBlock, which the
                // first update makes when any effect is enabled.
                _mpb.SetFloat(UseSlide, 1);
            })
            .OnComplete(() =>
            {
                // Only the enable flags and the fade sides are reset here. FillRate, Progress and
                // Visibility keep their final value of 1.
                if (_meshRenderer != null)
                {
                    if(setupCellShow.useSlide)
                    {
                        _mpb.SetFloat(UseSlide, 0);
                        _meshRenderer.SetPropertyBlock(_mpb);
                    }
                    if(setupCellShow.useScale)
                    {
                        _mpb.SetFloat(UseScale, 0);
                        _meshRenderer.SetPropertyBlock(_mpb);
                    }
                    if(setupCellShow.useFade)
                    {
                        _mpb.SetFloat(UseFade, 0);
                        _mpb.SetFloat(LeftSide, 0);
                        _mpb.SetFloat(RightSide, 0);
                        _mpb.SetFloat(TopSide, 0);
                        _mpb.SetFloat(BottomSide, 0);
                        _meshRenderer.SetPropertyBlock(_mpb);
                    }
                }
            });
        }
    }
}
