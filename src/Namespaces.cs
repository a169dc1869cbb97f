// Namespaces that some files import without using any type from them.
namespace GARDENIA.XMLData
{
}

namespace gt
{
}
