// Imported by the test tools; it declares nothing.
namespace SyteBex.UI
{
}
