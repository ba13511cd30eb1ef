using iTextSharp.text;
using iTextSharp.text.pdf;

// The iTextSharp 5 names the scripts use, where the served port (iTextSharp.LGPLv2.Core) spells them otherwise.
public static class ITextSharp5Names
{

    extension(BaseColor)
    {
        public static BaseColor WHITE => BaseColor.White;
        public static BaseColor BLACK => BaseColor.Black;
        public static BaseColor LIGHT_GRAY => BaseColor.LightGray;
    }

    extension(PdfPTable)
    {
        public static int ALIGN_RIGHT => Element.ALIGN_RIGHT;
    }

    // iTextSharp 5's padding above a paragraph: space before it.
    extension(Paragraph paragraph)
    {
        public float PaddingTop
        {
            get => paragraph.SpacingBefore;
            set => paragraph.SpacingBefore = value;
        }
    }
}
