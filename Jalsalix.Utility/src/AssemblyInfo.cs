[assembly: global::System.Reflection.AssemblyFileVersionAttribute("6.621.1087.0")]
[assembly: global::System.Reflection.AssemblyInformationalVersionAttribute("6.621.1087.0")]
[assembly: global::System.Reflection.AssemblyVersionAttribute("6.621.1087.0")]
