/*
 * Holds Document's native file and attachments handles, released by Close.
 */
namespace Evviria.PDF
{
    partial class Document
    {
        private unsafe _FSCRT_FILE* m_file;
        private unsafe _FSPDF_ATTACHMENTS* m_attachments;
    }

}
