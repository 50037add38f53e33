/* Custom code starts: usings */
using System;
/* Custom code ends: usings */

/* Custom code starts: members */
        // Own code of the class goes here; it is kept when the class is generated again.
        /* Custom code ends: members */
