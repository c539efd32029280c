<?xml version="1.0" encoding="utf-8"?>
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" omit-xml-declaration="yes" encoding="utf-8"/>
  <xsl:param name="uuid"/>
  <xsl:param name="count"/>
  <xsl:param name="supervised"/>
  <xsl:template match="/Root">
    <tr>
      <td><input type="checkbox" name="check{$count}" value="{$uuid}"/></td>
      <td><xsl:value-of select="DeviceName"/></td>
      <td><xsl:value-of select="AppleID"/></td>
      <td><xsl:value-of select="PhoneNumber"/></td>
      <td><xsl:value-of select="SerialNumber"/></td>
      <td><xsl:value-of select="ProductVersion"/></td>
      <td><xsl:value-of select="Date"/></td>
      <td><xsl:if test="$supervised = 'true'">監視対象</xsl:if></td>
    </tr>
  </xsl:template>
</xsl:stylesheet>
