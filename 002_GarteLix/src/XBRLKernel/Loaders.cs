// The add-in imports XBRLKernel.Loaders (FlexibleSectionHelper.cs) but uses nothing from it;
// declaring the namespace lets that line compile.
namespace XBRLKernel.Loaders
{
}
