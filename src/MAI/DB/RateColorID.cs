/*
 * Numbers the rate colors from White1 at 0 through Rainbow1 at 10; End at 11 counts them, and
 * Invalid is -1.
 */
namespace CardMaker.MAI.DB
{
    public enum RateColorID
    {
        White1,

        Blue1,

        Green1,

        Yellow1,

        Red1,

        Purple1,

        Copper1,

        Silver1,

        Gold1,

        Platinum1,

        Rainbow1,

        End,

        Begin = White1,

        Invalid = -1
    }
}
