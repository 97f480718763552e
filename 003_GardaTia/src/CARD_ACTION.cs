namespace GardaTia
{
	public enum CARD_ACTION
	{
		CARD_ACTION_INSERT = 0x01,        // card inserted
		CARD_ACTION_REMOVE = 0x02,        // card removed
		CARD_ACTION_SWIPE = 0x04,        // card swiped
		CARD_ACTION_TAP = 0x08,        // card tapped
		CARD_ACTION_REINSERT = 0x10,        // card re-inserted
		CARD_ACTION_SWIPE_AGAIN = 0x20,        // card re-swiped
		CARD_ACTION_TAP_AGAIN = 0x40,        // card re-tapped
	}
}
