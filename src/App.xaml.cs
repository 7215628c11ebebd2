using System.Windows;

namespace Obbera;

public partial class App:Application
{
}
