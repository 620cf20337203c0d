// Stand-in for Android: lets the Phone, which plays the device's screen and buttons, reach the host's view and dialog state.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Phone")]
