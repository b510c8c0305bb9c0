// The tests drive the program's own classes (LogicManager and the plug-ins are internal).
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Logic.Tests")]
