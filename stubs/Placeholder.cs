namespace Renvaren { }
