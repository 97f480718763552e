/*
 * Describes one screen object by its names, two ushort IDs and a rectangle given as top-left and
 * bottom-right corners. Each coordinate is limited to 0–65535.
 */
namespace GardaTia
{
	public class lcdItem
	{
		private string _screenName;
		private string _objectName;
		private ushort _screenID;
		private ushort _objectID;
		/// <summary>
		/// The setters accept any values, so nothing here keeps topLeftX at or below bottomRightX;
		/// for a box from (10,20) to (110,70), the width is 110−10 = 100 and the height is 70−20 =
		/// 50.
		/// </summary>
		private ushort _topLeftX;
		private ushort _topLeftY;
		private ushort _bottomRightX;
		private ushort _bottomRightY;

		public string screenName
		{
			get { return _screenName; }
			set { _screenName = value; }
		}

		public string objectName
		{
			get { return _objectName; }
			set { _objectName = value; }
		}

		public ushort screenID
		{
			get { return _screenID; }
			set { _screenID = value; }
		}

		public ushort objectID
		{
			get { return _objectID; }
			set { _objectID = value; }
		}

		public ushort topLeftX
		{
			get { return _topLeftX; }
			set { _topLeftX = value; }
		}

		public ushort topLeftY
		{
			get { return _topLeftY; }
			set { _topLeftY = value; }
		}

		public ushort bottomRightX
		{
			get { return _bottomRightX; }
			set { _bottomRightX = value; }
		}

		public ushort bottomRightY
		{
			get { return _bottomRightY; }
			set { _bottomRightY = value; }
		}
	}
}
