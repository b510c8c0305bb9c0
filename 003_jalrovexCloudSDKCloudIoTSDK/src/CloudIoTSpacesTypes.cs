// The tree, trait types and supported plug-ins are the ones of jalrovex.SDK.IoT.Spaces (019).
global using Tree = jalrovex.SDK.IoT.Spaces.Tree;
global using CloudIoTTraitType = jalrovex.SDK.IoT.Spaces.TraitType;
global using CloudIoTPluginSupported = jalrovex.SDK.IoT.Spaces.PluginSupported;
