<?xml version="1.0" encoding="utf-8"?>
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="text" encoding="utf-8"/>
  <xsl:template match="/Root">
    <xsl:value-of select="concat(DeviceName, ',', SerialNumber, ',', PhoneNumber, ',', IMEI, ',', AppleID, ',', Date)"/>
  </xsl:template>
</xsl:stylesheet>
