/*
 * Contract exposing Safix as a string property that can be both read and written.
 */
namespace CardMaker.Common
{
    public interface IURLMangling
    {
        string Safix { get; set; }
    }
}
