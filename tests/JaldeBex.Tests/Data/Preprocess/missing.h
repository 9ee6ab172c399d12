/* Includes a header that does not exist. */
#include "absent.h"
