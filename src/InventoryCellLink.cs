/*
 * Builds radial-fill connector flags inside grid slot backgrounds and steps each flag from empty
 * to half to full as connections are reported. SetObjectInGridSlot must run before
 * CreateConnectorFlag, or flags are created with zero size.
 */
using UnityEngine;
using UnityEngine.UI;

public class InventoryCellLink : MonoBehaviour
{
    [SerializeField] private GameObject frameObject;
    [SerializeField] private Color32 connectorFlagColor;
    /// <summary>
    /// A 60-unit cell gives a 64 by 64 flag.
    /// </summary>
    private float connectorFlagRatio = 64f / 60f;
    private Vector2 connectorFlagSize;

    public void SetObjectInGridSlot(float cellSize)
    {
        var size = cellSize * connectorFlagRatio;
        connectorFlagSize = new Vector2(size, size);
    }

    public GameObject CreateConnectorFlag(NORDEVEX.UIGridSlotBackground slotUI)
    {
        var flagObject = Instantiate(frameObject, slotUI.transform);
        flagObject.name = "Flag";
        flagObject.GetComponent<RectTransform>().sizeDelta = connectorFlagSize;
        var image = flagObject.GetComponent<Image>();
        image.color = connectorFlagColor;
        image.type = Image.Type.Filled;
        image.fillMethod = Image.FillMethod.Radial90;
        image.fillOrigin = (int)Image.Origin90.BottomRight;
        // New flags start empty, so the first EnableConnectorFlag call on them sees a zero fill.
        image.fillAmount = 0f;
        return flagObject;
    }

    public void UpdateConnectorState(GameObject connectorFlag, params Vector2Int[] direction)
    {
        if (direction.Length == 0)
        {
            DisableConnectorFlag(connectorFlag);
            return;
        }

        // Only the first direction is used, and any others are ignored.
        EnableConnectorFlag(connectorFlag, direction[0]);
    }

    private void EnableConnectorFlag(GameObject connectorFlag, Vector2Int direction)
    {
        // Trace: an empty flag told up becomes half filled and turned -90 degrees, and a later
        // call with any direction fills it fully at 0 degrees.
        var fillRatio = connectorFlag.GetComponent<Image>().fillAmount == 0 ? 0.5f : 1f;
        var rotation = (fillRatio == 0.5f && direction.Equals(Vector2Int.up)) ? -90 : 0;
        connectorFlag.GetComponent<RectTransform>().localEulerAngles = new Vector3(0, 0, rotation);
        connectorFlag.GetComponent<Image>().fillAmount = fillRatio;
    }

    private void DisableConnectorFlag(GameObject flag)
    {
        flag.GetComponent<Image>().fillAmount = 0f;
    }
}
