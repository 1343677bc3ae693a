/*
 * Binds one slider and one text field to a single transform property of either the icon or the
 * image inside the IllustrationItem that an IStartingItemSetup, found with GetComponentInParent,
 * exposes; the property is an anchored-position axis, the uniform scale or the z rotation. Awake
 * subscribes to that setup's OnSetup, so each newly shown item loads its stored rotation or scale
 * into the controls. Position values instead arrive through the radio buttons' axis event, which
 * reads the live anchored position. An edit on either control is written straight to the
 * illustration and mirrored into the other control, so the illustration holds the edited state
 * until the setup saves it.
 */
using NORDEVEX.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace NORDEVEX.UI
{
    public class ConfigStartingItem : MonoBehaviour
    {
        /// <summary>
        /// Selects the edited property; Postion uses the axis in _typeAxis, while Scale and
        /// Rotation ignore the axis.
        /// </summary>
        [SerializeField] private TypeConfig _typeConfig;
        [SerializeField] private RadioButtons _radioButtons;
        [SerializeField] private Slider _slider;
        [SerializeField] private TMP_InputField _inputField;
        /// <summary>
        /// True edits the icon rect and reads the icon fields of the config; false uses the image
        /// rect and image fields.
        /// </summary>
        [SerializeField] private bool isIcon;
        
        /// <summary>
        /// Set to None in Awake when no radio buttons are assigned, and SetPosition ignores any
        /// axis other than X and Y, so position edits then change nothing.
        /// </summary>
        private TypeAxis _typeAxis;
        public TypeAxis TypeAxis => _typeAxis;
        
        private IStartingItemSetup _startingItemSetup;

        private void Awake()
        {
            // Requires an IStartingItemSetup on this object or a parent; the result is used
            // unchecked here and in every handler.
            _startingItemSetup = GetComponentInParent<IStartingItemSetup>();

            _startingItemSetup.OnSetup += Setup;

            if (_radioButtons)
            {
                // Added after Setup, and a multicast event runs handlers in subscription order, so
                // after each new item is shown the radio buttons re-emit the selected axis and
                // SetTypeAxis reloads that item's anchored position.
                _startingItemSetup.OnSetup += _radioButtons.EmitOnToggleChange;
                _radioButtons.OnToggleChange += SetTypeAxis;
            }
            else
            {
                _typeAxis = NORDEVEX.UI.TypeAxis.None;
            }

            // RemoveAllListeners clears only listeners added from code, not ones set in the
            // Inspector.
            _slider.onValueChanged.RemoveAllListeners();
            _slider.onValueChanged.AddListener(OnSliderChanged);
                    
            _inputField.onValueChanged.RemoveAllListeners();
            _inputField.onValueChanged.AddListener(OnInputFieldChanged);
        }

        private void Setup()
        {
            if (_startingItemSetup == null)
            {
                return;
            }
            
            if (_startingItemSetup.CurrentData == null)
                return;
            
            var data = _startingItemSetup.CurrentData;
            // Position is not loaded here but through SetTypeAxis. Assigning the slider fires
            // OnSliderChanged, which writes the value back into the illustration; a Slider clamps
            // to its min and max, so a stored value outside that range is replaced by the clamped
            // one.
            if (_typeConfig == TypeConfig.Rotation)
            {
                // Only z is read because SetRotation edits rotation around z alone.
                var value = isIcon ? data.startingSelectionItemConfig.iconRotation.z : data.startingSelectionItemConfig.imageRotation.z;
                _slider.value = value;
                _inputField.text = value.ToString();
            }
            else if(_typeConfig == TypeConfig.Scale)
            {
                // Scale is edited as one uniform number, so x stands for all axes; a stored zero
                // vector shows as 0, and SetScale then applies scale one.
                var value = isIcon ? data.startingSelectionItemConfig.iconScale.x : data.startingSelectionItemConfig.imageScale.x;
                _slider.value = value;
                _inputField.text = value.ToString();
            }
        }

        private void SetTypeAxis(TypeAxis typeAxis)
        {
            // Stored before the null checks so later slider or field edits use the new axis even
            // when no illustration exists yet.
            _typeAxis = typeAxis;
            
            if (_startingItemSetup == null)
            {
                return;
            }
            
            if (_startingItemSetup.IllustrationItem == null)
                return;
            
            var illustrationItem = _startingItemSetup.IllustrationItem;
            var anchoredPosition = isIcon ? illustrationItem.RectIconItem.anchoredPosition : illustrationItem.RectImageItem.anchoredPosition;

            // Writing the slider fires OnSliderChanged, which calls SetPosition with this same
            // axis and value; the full-precision text written next is applied once more through
            // OnInputFieldChanged, so the position ends unchanged.
            _slider.value = GetValueAxis(_typeAxis, anchoredPosition);
            _inputField.text = GetValueAxis(_typeAxis, anchoredPosition).ToString();
        }

        /// <summary>
        /// Maps an axis to a component of a 2D position; Z, None and any unlisted value give 0
        /// because a Vector2 has no z.
        /// </summary>
        private float GetValueAxis(TypeAxis typeAxis, Vector2 vector2)
        {
            switch (typeAxis)
            {
                case TypeAxis.X:
                    return vector2.x;
                case TypeAxis.Y:
                    return vector2.y;
                case TypeAxis.Z:
                    break;
                case TypeAxis.None:
                    break;
                default:
                    break;
            }

            return 0f;
        }

        /// <summary>
        /// Same mapping for a Vector3, where Z returns z; only None and unlisted values give 0.
        /// </summary>
        private float GetValueAxis(TypeAxis typeAxis, Vector3 vector3)
        {
            switch (typeAxis)
            {
                case TypeAxis.X:
                    return vector3.x;
                case TypeAxis.Y:
                    return vector3.y;
                case TypeAxis.Z:
                    return vector3.z;
                case TypeAxis.None:
                    break;
                default:
                    break;
            }

            return 0f;
        }

        private void OnDestroy()
        {
            // Removes the same handlers Awake added, so the setup's event keeps no reference to
            // this destroyed control.
            if (_radioButtons)
            {
                _radioButtons.OnToggleChange -= SetTypeAxis;
                _startingItemSetup.OnSetup -= _radioButtons.EmitOnToggleChange;
            }
            
            _startingItemSetup.OnSetup -= Setup;

        }

        /// <summary>
        /// Slider and input field update each other; the slider's write fires the field's change event,
        /// which re-applies the same value and sets the slider without notifying.
        /// </summary>
        private void OnSliderChanged(float value)
        {
            // Edits are dropped until the setup has an illustration to act on.
            if (_startingItemSetup.IllustrationItem == null)
            {
                return;
            }
            
            var illustrationItem = _startingItemSetup.IllustrationItem;
            
            switch (_typeConfig)
            {
                case TypeConfig.Postion:
                    illustrationItem.SetPosition(isIcon, value, _typeAxis);
                    break;
                case TypeConfig.Scale:
                    illustrationItem.SetScale(isIcon, value);
                    break;
                case TypeConfig.Rotation:
                    illustrationItem.SetRotation(isIcon, value);
                    break;
            }
            
            // Setting the text fires OnInputFieldChanged, which parses this one-decimal string and
            // applies it again, so a drag to 12.345 leaves both the illustration and the slider at
            // 12.3.
            _inputField.text = value.ToString("F1");
        }

        private void OnInputFieldChanged(string value)
        {
            if (_startingItemSetup.IllustrationItem == null)
            {
                return;
            }
            
            // float.TryParse uses the current culture; a cleared field or a lone minus sign fails,
            // logs an error and leaves the illustration as it was.
            if (!float.TryParse(value, out var result))
            {
                Debug.LogError("parse error");
                return;
            }
            
            var illustrationItem = _startingItemSetup.IllustrationItem;
            
            switch (_typeConfig)
            {
                case TypeConfig.Postion:
                    illustrationItem.SetPosition(isIcon, result, _typeAxis);
                    break;
                case TypeConfig.Scale:
                    illustrationItem.SetScale(isIcon, result);
                    break;
                case TypeConfig.Rotation:
                    illustrationItem.SetRotation(isIcon, result);
                    break;
            }
            
            // Without notify, so the slider does not call OnSliderChanged and rewrite the field
            // while the user is typing.
            _slider.SetValueWithoutNotify(result);
        }
    }
}
