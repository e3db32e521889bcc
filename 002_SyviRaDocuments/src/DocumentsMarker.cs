/*
 * Declares an empty public class in the SyviRa.Documents namespace, with no members.
 */
namespace SyviRa.Documents;

public class DocumentsMarker
{
}
