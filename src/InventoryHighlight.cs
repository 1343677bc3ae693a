/*
 * Shows or hides a highlight frame and picks its sprite and rotation from a case number, a
 * rotation step and two diagonal flags.
 */
using UnityEngine;
using UnityEngine.UI;

public class InventoryHighlight : MonoBehaviour
{
    /// <summary>
    /// Must hold at least ten sprites, since index 9 is used.
    /// </summary>
    [SerializeField] private Sprite[] highlightSprite;

    public void ActiveFrame(bool value)
    {
        gameObject.SetActive(value);
    }

    public void ChangeFrame(int number, int rotate, bool specialCase, bool firstDiagonalAdjacent, bool secondDiagonalAdjacent)
    {
        gameObject.name = "Highlight Frame";
        int spriteNumber = 0;
        // Each rotate step turns the frame 90 degrees clockwise on screen, because a positive Z
        // angle turns counterclockwise.
        const float rotateMultiplier = -90f;

        if (!specialCase)
        {
            switch (number)
            {
                case 0:
                    spriteNumber = 9;
                    break;
                case 1:
                    // The two flags add 1 and 2, so with both set the sprite is 3, and with rotate
                    // 2 the frame turns -180 degrees.
                    spriteNumber += firstDiagonalAdjacent ? 1 : 0;
                    spriteNumber += secondDiagonalAdjacent ? 2 : 0;
                    GetComponent<RectTransform>().localEulerAngles = new Vector3(0, 0, rotate * rotateMultiplier);
                    break;
                case 2:
                    spriteNumber = 4;
                    spriteNumber += firstDiagonalAdjacent ? 1 : 0;
                    // Example: rotate 1 with the first flag set gives sprite 5 at -270 degrees.
                    GetComponent<RectTransform>().localEulerAngles = new Vector3(0, 0, (rotate + 2) * rotateMultiplier);
                    break;
                case 3:
                    spriteNumber = 7;
                    GetComponent<RectTransform>().localEulerAngles = new Vector3(0, 0, (rotate + 1) * rotateMultiplier);
                    break;
                case 4:
                    // Cases 0 and 4 and any unlisted number keep the previous rotation, and
                    // unlisted numbers use sprite 0.
                    spriteNumber = 8;
                    break;
            }
        }
        else
        {
            spriteNumber = 6;
            GetComponent<RectTransform>().localEulerAngles = new Vector3(0, 0, rotate * rotateMultiplier);
        }

        GetComponent<Image>().sprite = highlightSprite[spriteNumber];
    }
}
