// syvelinThread is the one of 018 (linked into this project in Logic.csproj); its callers here
// have no using for its namespace.
global using jalrovex.SDK.EVE.MQTT;
