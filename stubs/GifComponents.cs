// Stand-in for the Gif.Components library, which no registry here serves: Sample.cs imports the
// namespace and uses none of its types, so the namespace is all there is.
namespace Gif.Components {
}
