// Imported by the shop and currency UI; it declares nothing.
namespace Stores
{
}
