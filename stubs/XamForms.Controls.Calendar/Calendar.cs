// Stand-in for XamForms.Controls.Calendar's Android entry point, XamForms.Controls.Droid.Calendar.Init(): it
// registers the calendar's renderer, and no renderer draws here, so there is nothing to register.
namespace XamForms.Controls.Droid
{
    public static class Calendar
    {
        public static void Init()
        {
        }
    }
}
