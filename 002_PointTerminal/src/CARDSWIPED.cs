/*
 * Card swipe and removal codes, plus TEDO, which packs four characters into one int with 'T' in
 * the top byte ('T' 0x54, 'e' 0x65, 'D' 0x44, 'o' 0x6F).
 */
namespace PointTerminal
{
    enum CARDSWIPED:int
    {
        CARD_SWIPED = 0x20,
        CARD_REMOVED = 0x21,
        TEDO = 'T' << 24 | 'e' << 16 | 'D' << 8 | 'o'       /* 0x5465446F */
    };
}
