namespace IECaptSvc
{
    using System.ComponentModel;

    public partial class IECaptService
    {
        private IContainer components = null;

        private void InitializeComponent()
        {
            this.components = new Container();
            this.ServiceName = "Service1";
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
