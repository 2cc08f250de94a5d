/*
 * A Toggle that shows normalImage while off and selectImage while on, and flips its state on each
 * pointer click while its own interactable flag is set.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Calveno.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class LuaToggleButton : Toggle, IPointerClickHandler
    {
        [SerializeField] private bool _interactable = true;
        [SerializeField] public Image normalImage;
        [SerializeField] public Image selectImage;


        private bool _isOn = false;


        new public bool interactable
        {
            get { return _interactable; }
            set
            {
                _interactable = value;
                base.interactable = value;
            }
        }

        new public bool isOn
        {
            get { return _isOn; }
            set
            {
                _isOn = value;
                // Both image fields must be assigned before isOn is set, or these calls
                // dereference null.
                normalImage.gameObject.SetActive(!_isOn);
                selectImage.gameObject.SetActive(_isOn);
                base.isOn = value;
            }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // This reads the shadowing _interactable property, not base.interactable.
            if (interactable)
            {
                isOn = !isOn;
            }
        }
    }
}
