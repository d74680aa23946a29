/*
 * Declares EmptyMarker, a class with only a public parameterless constructor.
 */
namespace Startup {
    public class EmptyMarker
    {
        public EmptyMarker() {}
    }
}
