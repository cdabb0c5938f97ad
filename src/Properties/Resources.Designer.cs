namespace AutoFrissito.Properties {
    /// <summary>
    ///   A lokalizált karakterlánc-erőforrások kereséséhez használható erősen típusos erőforrásosztály stb.
    /// </summary>
    // Ezt az osztályt az osztályok ResGen vagy Visual Studio. A NET nevű eszközével hozta létre
    // automatikusan. 
    // Ha módosítani szeretné, ne a .cs fájlt szerkessze, helyette módosítsa a .rsx-fájlt a ResGen
    // futtatásával (ehhez nyissa meg a VS-projektet), és juttassa el újra ezt a fájlt a fordításhoz.
    // Az osztály létrehozásának és felépítésének módosításához módosítsa a .ResX-fájlok, például
    // az alábbiak valamelyikét: /str vagy /str:osztály, névtér, ");
    // be: /publicClass.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager _resMgr;
        
        private static global::System.Globalization.CultureInfo _resCulture;
        
        internal Resources() {
        }
        
        /// <summary>
        ///   Visszatérési érték a gyorsítótárba ágyazott ResourceManager példánynak.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(_resMgr, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("AutoFrissito.Properties.Resources", typeof(Resources).Assembly);
                    _resMgr = temp;
                }
                return _resMgr;
            }
        }
        
        /// <summary>
        ///   Felülírja az aktuális szál CurrentUICulture tulajdonságát.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return _resCulture;
            }
            set {
                _resCulture = value;
            }
        }
    }
}
