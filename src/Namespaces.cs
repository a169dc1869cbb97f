// Namespaces that first-commit files import without using any type from them.
namespace GARDENIA.XMLData
{
}

namespace gt
{
}
