/*
 * Switches the main light between its scene values and reduced deferred-mode values whenever
 * TAGameManager reports a graphic quality change, then raises OnChangeDeferredRenderMode with the
 * new mode. Start records the light's values and subscribes; OnDestroy unsubscribes.
 */
using System;
using NORDEVEX;
using UnityEngine;

public class DeferredRenderMode : MonoBehaviour, IDeferredRender
{
    [SerializeField] private Light mainLight;
    [SerializeField] private float mainLightIntensityDeferred = 0.35f;
    [SerializeField] private float mainLightShadowStrengthDeferred = 0.5f;
    [SerializeField] private GraphicQuality activatedAtGraphicQuality = GraphicQuality.High;
    private bool isDeferredMode;
    private float defaultIntensity;
    private float defaultShadowStrength;

    public bool IsDeferredMode => isDeferredMode;
    
    public Action<bool> OnChangeDeferredRenderMode;

    private void Start()
    {
        // These values are captured once, before any switch, so SetLowQuality can restore them.
        // Nothing switches at Start itself, so isDeferredMode stays false until the first quality
        // change.
        defaultIntensity = mainLight.intensity;
        defaultShadowStrength = mainLight.shadowStrength;
        TAGameManager.Instance.eventGraphicQualityChanged += ActiveDeferredRenderMode;
    }

    private void ActiveDeferredRenderMode()
    {
        // Qualities ordered below activatedAtGraphicQuality use the captured light values; that
        // quality and above use the deferred ones.
        if (TAGameManager.Instance.CurrentGraphicQuality < activatedAtGraphicQuality)
        {
            SetLowQuality();
        }
        else
        {
            SetHighQuality();
        }
    }

    private void SetLowQuality()
    {
        mainLight.intensity = defaultIntensity;
        mainLight.shadowStrength = defaultShadowStrength;
        isDeferredMode = false;
        OnChangeDeferredRenderMode?.Invoke(isDeferredMode);
        Debug.Log("Deferred Render Mode: Set Low Quality");
    }
    
    private void SetHighQuality()
    {
        mainLight.intensity = mainLightIntensityDeferred;
        mainLight.shadowStrength = mainLightShadowStrengthDeferred;
        isDeferredMode = true;
        OnChangeDeferredRenderMode?.Invoke(isDeferredMode);
        Debug.Log("Deferred Render Mode: Set High Quality");
    }

    private void OnDestroy()
    {
        TAGameManager.Instance.eventGraphicQualityChanged -= ActiveDeferredRenderMode;
    }
}
