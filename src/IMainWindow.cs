/*
 * Declares the interface that MainWindow implements to expose its InitializeComponent method.
 */
namespace GARVETOR
{
    interface IMainWindow
    {
        void InitializeComponent();
    }
}
