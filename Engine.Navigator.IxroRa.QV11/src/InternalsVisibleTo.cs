using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Engine.Navigator.IxroRa.QV11.Tests")]
