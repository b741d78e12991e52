global using Xunit;
global using static StandIn.TouchScreen;
