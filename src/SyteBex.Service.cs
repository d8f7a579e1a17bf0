// Imported by PlayManager; it declares nothing.
namespace SyteBex.Service
{
}
