// Placeholder for the Flash embedding script that the HTML export copies; the script is not part of this copy.
