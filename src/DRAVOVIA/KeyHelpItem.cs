/*
 * Shows one button hint: a localized label and a key icon. The icon changes to match the input
 * device in use. The icon is looked up by key and by controller type.
 */
using UnityEngine.InputSystem;
using UnityEngine.UI;
using UnityEngine;
using UniRx;

namespace DRAVOVIA
{
	public class KeyHelpItem : MonoBehaviour
	{
		[SerializeField]
		Image m_keyIconImage;
		[SerializeField]
		TextLabel m_textLabel;

		private KeyIcon m_keyIcon;

		private enum ControllerType
		{
			Xbox,
			Ps,
			Keyboard,
			Switch
		}
		private const string INPUT_DEVICE_KEYBOARD = "Keyboard";
		private const string INPUT_DEVICE_SWITCH_PRO = "Pro Controller";
		private const string INPUT_DEVICE_PS = "Wireless Controller";
		private const string INPUT_DEVICE_XBOX = "Xbox Controller";

		public void Setup(KeyIcon keyIcon, MSGID msgID)
		{
			m_keyIcon = keyIcon;
			// 文言
			m_textLabel.Set(msgID, -1);
			// Index 0 is the value of ControllerType.Xbox, so that icon is shown until the first
			// device change. The subscription ends when this object is destroyed.
			m_keyIconImage.sprite = GBSystem.Instance.RefKeyIconParams().KeyIconParam[(int)m_keyIcon].GetKeyIcon(0);

			GBInput.OnDeviceChanged()
				.Subscribe(device =>
				{
					changeKeyIcon(device);
				})
				.AddTo(this);
		}


		/// <summary>
		/// Maps the device's display name to a controller type, whose integer value picks the icon
		/// variant for this key. Any device not matched by name uses the keyboard icon.
		/// </summary>
		private void changeKeyIcon(InputDevice inputDevice)
		{
			// A null device leaves the current icon unchanged.
			if (inputDevice == null)
			{
				return;
			}
			ControllerType controllerType;
			switch (inputDevice.displayName)
			{
				case INPUT_DEVICE_XBOX:
					{
						controllerType = ControllerType.Xbox;
						break;
					}
				case INPUT_DEVICE_PS:
					{
						controllerType = ControllerType.Ps;
						break;
					}
				case INPUT_DEVICE_KEYBOARD:
					{
						controllerType = ControllerType.Keyboard;
						break;
					}
				case INPUT_DEVICE_SWITCH_PRO:
					{
						controllerType = ControllerType.Switch;
						break;
					}
				default:
					{
						controllerType = ControllerType.Keyboard;
						break;
					}
			}
			m_keyIconImage.sprite = GBSystem.Instance.RefKeyIconParams().KeyIconParam[(int)m_keyIcon].GetKeyIcon((int)controllerType);
		}
	}
}
