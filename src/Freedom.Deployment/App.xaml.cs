using System.Windows;

namespace Freedom.Deployment;

public partial class App : Application
{
}
