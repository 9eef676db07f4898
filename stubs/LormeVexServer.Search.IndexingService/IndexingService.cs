// Stand-in for the Search indexing service: the assembly the Search install copies into a site's bin
// folder, and whose version the Search upgrade wizard reads to list the sites it can upgrade. The
// service itself is not here; the assembly holds nothing but its name and version.
