using System.Runtime.CompilerServices;

// The version adapter (Engine.Navigator.IxroRa.QV11) uses the root's internal helpers: constants,
// URI and date conversions.
[assembly: InternalsVisibleTo("Engine.Navigator.IxroRa.QV11")]
