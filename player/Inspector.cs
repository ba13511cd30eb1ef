// The inspector values the jobs need, in their plainest form (what the editor's scene would hold),
// one file an area.
namespace Player
{
    static partial class Inspector
    {
        public static void Apply()
        {
            Shell();
            Integrations();
            Inventory();
            Billing();
            Dues();
            Accounting();
            Gst();
            HR();
        }
    }
}
