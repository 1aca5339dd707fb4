// Stands in for the members the built files use of classes whose own files are still on the <Compile Remove> list; delete a class here when its file comes into the build.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

