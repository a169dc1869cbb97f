/*
 * Two-state image button built on gtButton: it holds separate off and on images for the normal,
 * hover and pressed states. It copies whichever set matches isOn into the base class's backNormal,
 * backHover and backPressed. Image setters write through to the base only when their state is
 * current, and toggling isOn swaps all three images and repaints.
 */
using System.Drawing;

using gt;

namespace GARDENIA.UI
{
	/// <summary>
	/// GARDENIA RTA开关按钮，扩展gtButton类。
	/// </summary>
	class RTASwitch : gtButton
	{
		#region OffImage
		private Image _offNormal;
		public Image offNormal
		{
			get { return _offNormal; }
			set
			{
				_offNormal = value;
				// An image for the inactive state is only stored until isOn next switches; _isOn
				// starts false, so off images take effect at once.
				if ( !_isOn )
				{
					base.backNormal = _offNormal;
				}
			}
		}
		private Image _offHover;
		public Image offHover
		{
			get { return _offHover; }
			set
			{
				_offHover = value;
				if ( !_isOn )
				{
					base.backHover = _offHover;
				}
			}
		}
		private Image _offPressed;
		public Image offPressed
		{
			get { return _offPressed; }
			set
			{
				_offPressed = value;
				if ( !_isOn )
				{
					base.backPressed = _offPressed;
				}
			}
		}
		#endregion
		#region onImage
		private Image _onNormal;
		public Image onNormal
		{
			get { return _onNormal; }
			set
			{
				_onNormal = value;
				if ( _isOn )
				{
					base.backNormal = _onNormal;
				}
			}
		}
		private Image _onHover;
		public Image onHover
		{
			get { return _onHover; }
			set
			{
				_onHover = value;
				if ( _isOn )
				{
					base.backHover = _onHover;
				}
			}
		}
		private Image _onPressed;
		public Image onPressed
		{
			get { return _onPressed; }
			set
			{
				_onPressed = value;
				if ( _isOn )
				{
					base.backPressed = _onPressed;
				}
			}
		}
		#endregion

		private bool _isOn;
		public bool isOn
		{
			get { return _isOn; }
			set
			{
				if ( _isOn != value )
				{
					_isOn = value;

					// All three images are swapped together, so hover and pressed never show the
					// other state's picture.
					if ( _isOn )
					{
						base.backNormal = onNormal;
						base.backHover = onHover;
						base.backPressed = onPressed;
					}
					else
					{
						base.backNormal = offNormal;
						base.backHover = offHover;
						base.backPressed = offPressed;
					}

					Invalidate();

				}
			}
		}

		public RTASwitch() : base()
		{
			base.userGDIPaint = false;
        }
	}
}
