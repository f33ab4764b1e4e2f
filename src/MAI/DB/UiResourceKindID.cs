/*
 * Numbers CardBase as 0, CardChara as 1 and CardMask as 2, with End at 3.
 */
namespace CardMaker.MAI.DB
{
    public enum UiResourceKindID
    {
        CardBase,

        CardChara,

        CardMask,

        End,

        Begin = CardBase,

        Invalid = -1
    }
}
